namespace Torritix.QuickConnect.AdsiHelpers {
    /// <summary>One level of a container path to create: the object's name and its class.</summary>
    public class PathDescriptionEntry {
        public string Name { get; set; }
        public string ObjectType { get; set; }
    }
}
