namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Set of filter conditions
    /// </summary>
    public class QcOperationsFilter
    {
        /// <summary>
        /// Gets or sets filter for operation source object
        /// </summary>
        public QcEntryFilter SrcFilter { get; set; }

        /// <summary>
        /// Gets or sets filter for operation target object
        /// </summary>
        public QcEntryFilter DstFilter { get; set; }
    }
}
