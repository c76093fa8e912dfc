// File : IQcExtensionsManager.cs
// Desc : QC Extensions Manager Interface Definition

using System.Collections.Generic;
using System.Linq;

using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Extensions manager interface.
    /// Defines methods for manipulating extension adapters.
    /// </summary>
    public interface IQcExtensionsManager
    {
        /// <summary>
        /// Reloads all extensions from the "extensions.config"
        /// </summary>
        void ReloadExtensions();

        /// <summary>
        /// Gets all of the extension adapters.
        /// </summary>
        IExtensionAdapter[] ExtensionAdapters { get; }

        /// <summary>
        /// Gets extension adapters of a specified target.
        /// </summary>
        /// <param name="targets">The required target.</param>
        /// <returns>An array of extension adapters, that match the specified target.</returns>
        IList<IExtensionAdapter> GetExtensionAdapters(ExtensionTargets targets);

        /// <summary>
        /// Gets extensions information of a specified target.
        /// </summary>
        /// <param name="targets">The required target.</param>
        /// <returns>An array of extensions' information, that match the specified target.</returns>
        IList<ExtensionInfo> GetExtensionInfos(ExtensionTargets targets);

        /// <summary>
        /// Finds an extension adapter.
        /// </summary>
        /// <param name="extensionCommand">The extension information, which identifies the required extension adapter.</param>
        /// <returns>An extension adapter that matches the required information; null if an adapter is not found</returns>
        IExtensionAdapter FindExtensionAdapter(ExtensionCommand extensionCommand);

        /// <summary>
        /// Creates an extension adapter instance.
        /// </summary>
        /// <param name="extensionCommand">The information, which identifies the extension</param>
        /// <returns>The created extension adapter</returns>
        IExtensionAdapter CreateExtensionAdapter(ExtensionCommand extensionCommand);

        /// <summary>
        /// Creates an extension adapter
        /// </summary>
        /// <param name="id">An extension adapter ID</param>
        /// <returns>The created extension adapter</returns>
        IExtensionAdapter CreateExtensionAdapter(string id);

        /// <summary>
        /// Creates a PowerShell Script Extension Adapter
        /// </summary>
        IExtensionAdapter CreatePowerShellScriptExtensionAdapter();
    }
}
