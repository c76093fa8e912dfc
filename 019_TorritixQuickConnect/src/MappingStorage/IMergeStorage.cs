namespace Torritix.QuickConnect.MappingStorage
{
    /// <summary>
    /// Defines storage for merged data
    /// </summary>
    public interface IMergeStorage
    {
        /// <summary>
        /// Saves merged data
        /// </summary>
        /// <param name="key"></param>
        /// <param name="mergedAttributeValues"></param>
        void SaveMergingData(MergingDataKey key, QcMergedAttributeValues mergedAttributeValues);

        /// <summary>
        /// Gets merging data
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        QcMergedAttributeValues GetMergingData(MergingDataKey key);
    }
}
