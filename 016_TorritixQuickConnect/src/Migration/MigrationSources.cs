namespace Torritix.QuickConnect.Migration
{
    /// <summary>
    /// Defines project version might be migrated.
    /// </summary>
    public enum MigrationSources
    {
        /// <summary>
        /// Represents Quick Connect 5.0 project.
        /// </summary>
        QC50,

        /// <summary>
        /// Represents Quick Connect 5.1 project.
        /// </summary>
        QC51,

        /// <summary>
        /// Represents Quick Connect 5.2 project.
        /// </summary>
        QC52,

        /// <summary>
        /// Represents Quick Connect 5.3 project.
        /// </summary>
        QC53,

        /// <summary>
        /// Represents Quick Connect 5.4 project.
        /// </summary>
        QC54,
    }
}
