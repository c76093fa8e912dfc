/*
 * Holds one SystemEntry as the extension variable "srcObj" in a value container and reads it back
 * through SourceObject.
 */
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Extensions
{
    class SystemEntryExtensionVars
    {
        public SystemEntryExtensionVars(SystemEntry sourceEntry)
        {
            // Field initializers run before this body, so sourceObject and values already exist
            // when the entry is stored.
            values.SetValue(sourceObject, sourceEntry);
        }

        ExtensionVarDescription<SystemEntry> sourceObject= ExtensionVarDescription<SystemEntry>.Create("srcObj", null);
        ExtensionVarValueContainer values = new ExtensionVarValueContainer();

        public SystemEntry SourceObject { get { return values.GetValue(sourceObject); } }
    }
}
