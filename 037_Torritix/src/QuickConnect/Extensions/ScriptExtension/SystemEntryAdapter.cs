/*
 * Lets a script read and write a SystemEntry's attributes like a dictionary and see its type,
 * parent path and name. ProcessRecord unwraps any adapter the script outputs back to this entry.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Extensions.ScriptExtension
{
    /// <summary>
    /// This class provides a simple coll representation for PowerShell extension.
    /// </summary>
    public class SystemEntryAdapter : AttributesCollectionAdapter
    {
        SystemEntry systemEntry;
        public SystemEntryAdapter(SystemEntry systemEntry)
            : base(systemEntry.Attributes)
        {
            this.systemEntry = systemEntry;
        }

        /// <summary>
        /// This is the wrapped entry itself, used to recover it from script output.
        /// </summary>
        public SystemEntry SystemEntry
        {
            get { return systemEntry; }
        }

        public string ObjectType
        {
            get { return systemEntry.ObjectType; }
        }

        public string ParentPath
        {
            get { return systemEntry.ParentPath; }
        }

        public string Name
        {
            get { return systemEntry.Name; }
        }
    }
}
