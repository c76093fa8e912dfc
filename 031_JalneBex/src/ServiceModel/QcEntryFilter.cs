using System.Collections.Generic;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// Selects entries by name, path, parent path and attribute values.
    /// </summary>
    public class QcEntryFilter
    {
        private Dictionary<string, string> dict = new Dictionary<string, string>();

        public string this[string attrName]
        {
            get { return dict[attrName]; }
            set { dict[attrName] = value; }
        }

        public string Name { get; set; }

        public string Path { get; set; }

        public string ParentPath { get; set; }

        public IEnumerable<string> AttributesForFilteringNames
        {
            get { return dict.Keys; }
        }
    }
}
