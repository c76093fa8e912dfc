namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Full import job.
    /// </summary>
    internal class FullImportJob : ImportJobBase
    {
        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FullImportJob"/> class.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="importStorage">The import storage.</param>
        public FullImportJob(
            IQcConnectorConnection connector,
            Torritix.QuickConnect.ExecutionStorage.IImportExecutionStorage importStorage)
            : base(connector, importStorage)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs the full import first, so the anchor check that follows covers every object this
        /// run imported.
        /// </summary>
        public override void Execute()
        {
            ExecuteImport(importStorage.CreateFullModeImporter());

            // The anchor check is skipped once a stop has been requested.
            if (!shouldStop)
            {
                importStorage.CheckAnchorUniquiness();
            }
        }

        #endregion

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
