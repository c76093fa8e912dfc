/*
 * Internal logging contracts for rendering an event to text, initializing with a configuration and
 * closing, reporting stack-trace needs, and naming runtime operating systems.
 */
namespace NLog.Internal
{
    using NLog.Config;

    internal interface IRenderable
    {
        string Render(LogEventInfo logEvent);
    }

    internal interface ISupportsInitialize
    {
        void Initialize(LoggingConfiguration configuration);

        void Close();
    }

    internal interface IUsesStackTrace
    {
        StackTraceUsage StackTraceUsage { get; }
    }

    internal enum RuntimeOS
    {
        Any,
        Unix,
        WindowsCE,
        Windows,
        WindowsNT,
        Unknown,
    }
}
