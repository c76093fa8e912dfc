namespace Torritix.QuickConnect.Common {
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Defines helper class and service providing access to copies of connection parameters.
    /// Motivation: don't want to interfere to potential creator of helper with keeping connection information
    /// and providing method to obtain a copy of properties.
    /// </summary>
    public class ConnectionInfoHelperBase {

        private readonly IConnectionParameterCollection _connectionParameters;

        public IConnectionParameterCollection ConnectionParameters {
            get { return _connectionParameters; }
        }

        public ConnectionInfoHelperBase(IConnectionParameterCollection connectionParameters) {
            _connectionParameters = connectionParameters;
        }

        /// <summary>
        /// Works on a clone, so removing excluded names never alters the source collection; names
        /// absent from the clone are simply passed to Remove.
        /// </summary>
        public static IConnectionParameterCollection GetParametersCopy(IConnectionParameterCollection baseParams, params string[] paramsToExclude) {
            IConnectionParameterCollection params_copy = baseParams.Clone();
            foreach (var param in paramsToExclude)
                params_copy.Remove(param);
            return params_copy;
        }

        public IConnectionParameterCollection GetParametersCopy(params string[] paramsToExclude) {
            return GetParametersCopy(_connectionParameters, paramsToExclude);
        }
    }
}
