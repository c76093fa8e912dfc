/*
 * An internal type-factory contract, an install contract and the stack-trace usage levels for
 * logging configuration.
 */
namespace NLog.Config
{
    using System;
    using System.Reflection;

    internal interface IFactory
    {
        void Clear();

        void ScanAssembly(Assembly theAssembly, string prefix);

        void RegisterType(Type type, string itemNamePrefix);
    }

    public interface IInstallable
    {
        void Install(InstallationContext installationContext);

        void Uninstall(InstallationContext installationContext);

        bool? IsInstalled(InstallationContext installationContext);
    }

    public enum StackTraceUsage
    {
        None = 0,
        WithoutSource = 1,
        WithSource = 2,
        /// <summary>
        /// Max is an alias of WithSource, both 2, so every level is at most Max and ToString of 2
        /// may print either name.
        /// </summary>
        Max = 2,
    }
}
