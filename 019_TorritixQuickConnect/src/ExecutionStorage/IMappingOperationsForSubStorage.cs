namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines mapping operation only for sub storage
    /// </summary>
    public interface IMappingOperationsForSubStorage
    {
        /// <summary>
        /// Calculates mapping operations for records are already mapped
        /// </summary>
        void CalcAlreadyMappedObjects();

        /// <summary>
        /// Calculates unmapping operations for records are already mapped
        /// </summary>
        void UnmapAlreadyMappedObjects();

        /// <summary>
        /// Calculates mapping operations for records in shared storage that already mapped
        /// </summary>
        void CalcSharedMappedObjects();
    }
}
