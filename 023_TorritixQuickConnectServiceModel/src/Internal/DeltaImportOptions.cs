/*
 * Plain settings holder for delta imports: whether to use them, whether to merge imported
 * attributes, and an explicit import cookie. Both flags start false and the cookie starts empty;
 * only this assembly can create an instance.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class DeltaImportOptions
    {
        bool useDeltaImport;
        bool mergeImportedAttributes;
        string explicitImportCookie = string.Empty;

        internal DeltaImportOptions()
        { }

        public bool UseDeltaImport
        {
            get { return useDeltaImport; }
            set { useDeltaImport = value; }
        }

        public string ExplicitImportCookie
        {
            get { return explicitImportCookie; }
            set { explicitImportCookie = value; }
        }

        public bool MergeImportedAttributes
        {
            get { return mergeImportedAttributes; }
            set { mergeImportedAttributes = value; }
        }
    }
}
