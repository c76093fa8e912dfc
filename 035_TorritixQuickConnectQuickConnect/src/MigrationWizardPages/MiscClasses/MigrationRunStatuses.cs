namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses
{
    /// <summary>
    /// State of one migration run, as the progress page and its status panel show it.
    /// </summary>
    public enum MigrationRunStatuses
    {
        Running,
        CompletedSuccess,
        CompletedError,
        Aborted,
    }
}
