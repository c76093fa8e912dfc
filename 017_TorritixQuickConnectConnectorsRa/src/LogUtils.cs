using System;
using NLog;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
    /// <summary>
    /// Debug logging used throughout the connector; the message is formatted only when debug
    /// logging is on.
    /// </summary>
    internal static class LogUtils
    {
        public static void DebugLog(Logger log, string format, params object[] args)
        {
            if (!log.IsDebugEnabled)
                return;
            log.Debug(args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public static void DebugException(Logger log, string message, Exception ex)
        {
            if (log.IsDebugEnabled)
                log.Debug(ex, message);
        }

        public static void DebugDumpOimObject(Logger log, OimSimpleObject obj)
        {
            if (!log.IsDebugEnabled || obj == null)
                return;
            foreach (var attr in obj.Attributes)
                log.Debug("  {0}: {1} = {2}", obj.Id, attr.Key, attr.Value);
        }
    }

    /// <summary>
    /// Names of the connector's pseudo attributes ("__name__"), which are never columns.
    /// </summary>
    internal static class AttributeNames
    {
        public static bool IsSystemAttribute(string name)
        {
            return name != null && name.Length > 4 && name.StartsWith("__", StringComparison.Ordinal) && name.EndsWith("__", StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Messages of the connector's errors.
    /// </summary>
    internal static class Strings
    {
        public const string AlreadyConnected = "The connector is already connected.";
        public const string ConnectorIsNotConnected = "The connector is not connected.";
        public const string RenameIsNotSupported = "Renaming objects is not supported by this connector.";
        public const string UnabaleToGetQoimBinariesPath = "Unable to find the identity-manager client assemblies in the configured path.";
        public const string CannotMoveObject = "The object '{0}' can't be moved to the requested parent.";
        public const string InvalidConnectionParameters = "The connection parameters are incomplete: database server and name are needed, and a user name unless Windows authentication is used.";
    }
}
