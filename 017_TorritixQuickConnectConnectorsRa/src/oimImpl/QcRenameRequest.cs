/*
 * Serializable snapshot of a rename request: the new name, its alternative names and the attribute
 * names to load. These are set only by FromIRenameRequest, which throws ArgumentNullException for
 * a null request.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    [Serializable]
    public class QcRenameRequest
    {
        private QcRenameRequest()
        { }

        public static QcRenameRequest FromIRenameRequest(IRenameRequest renameRequest, QcAttributeNameCollection attributesToLoad)
        {
            if (renameRequest == null)
            {
                throw new ArgumentNullException("renameRequest");
            }

            QcRenameRequest retVal = new QcRenameRequest();
            retVal.Name = renameRequest.Name;
            // The list is assigned to the property first and filled afterwards through the local
            // reference; a null source leaves it empty, never null.
            var alternativeNames = new List<string>();
            retVal.AlternativeNames = alternativeNames;
            if (renameRequest.AlternativeNames != null)
            {
                alternativeNames.AddRange(renameRequest.AlternativeNames);
            }
            // Attributes to load are optional; passing null gives an empty collection.
            retVal.AttributesToLoad = new QcAttributeNameCollection();
            if (attributesToLoad != null)
            {
                retVal.AttributesToLoad.AddRange(attributesToLoad);
            }
            return retVal;
        }

        public string Name { get; private set; }

        public IList<string> AlternativeNames { get; private set; }

        public QcAttributeNameCollection AttributesToLoad { get; private set; }
    }
}
