namespace Torritix.QuickConnect.EventLogging
{
    /// <summary>
    /// This enum contains category IDs for the event log writer.
    /// </summary>
    public enum CategoryIds
    {
        /// <summary>
        /// This field is the id of the general event category.
        /// </summary>
        General = 1,

        /// <summary>
        /// This field is a category id for workflow and mapping run groups.
        /// </summary>
        /// <remarks>
        /// Actual message ids include workflow and mapping run ids.
        /// </remarks>
        Run = 2,
    }
}
