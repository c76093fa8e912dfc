namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Describes the operations on nested objects that one request led to: the sync history
    /// cookie that finds them, the object types on both sides, a display name and their count.
    /// </summary>
    public class NestedOperationsDescriptor
    {
        public string Cookie { get; set; }

        public string TargetObjectsType { get; set; }

        public string SourceObjectsType { get; set; }

        public string DisplayName { get; set; }

        public int OperationsCount { get; set; }
    }
}
