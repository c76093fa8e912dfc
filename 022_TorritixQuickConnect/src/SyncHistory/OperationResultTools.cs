/*
 * Extension methods that read the id from an operation result. They return null when the result is
 * null or is not a sync-history operation.
 */
namespace Torritix.QuickConnect.SyncHistory {
    using ServiceModel.Internal;
    using NLog;

    // Helper for unwrapping operation results:
    internal static class OperationResultTools {
        private static readonly Logger log = LogManager.GetCurrentClassLogger(); 
        public static long? GetResultId ( this IOperationResult operationResult ) {
            var result = operationResult as SyncHistoryOperation;
            return result != null ? result.Id : null;
        }
        public static long? GetResultId ( this IMappingOperationResult operationResult ) {
            var mappingResult = operationResult as SyncHistoryMappingOperation;
            // Logs the id, or "null" when the cast failed, before the same check decides the
            // return value.
            log.Debug ( "GetMappingOperationResults: operationIdStart: {0}", mappingResult != null ? mappingResult.Id.ToString () : "null" );
            return mappingResult != null ? mappingResult.Id : null;
        }
    }
}
