/*
 * Serializable snapshot of an attribute modification request, together with the attribute names to
 * load. It is created only through FromIModifyAttributesRequest, which throws on a null request.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    [Serializable]
    public class QcModifyRequest
    {
        private QcModifyRequest()
        { }
        
        public static QcModifyRequest FromIModifyAttributesRequest(IModifyAttributesRequest modifyRequest, QcAttributeNameCollection attributesToLoad)
        {
            if (modifyRequest == null)
            {
                throw new ArgumentNullException("modifyRequest");
            }

            QcModifyRequest retVal = new QcModifyRequest();
            // Both collections are new instances filled from the inputs. A null source therefore
            // yields an empty collection rather than null, and adding to or removing from the
            // caller's collections later does not change this object.
            retVal.Attributes = new QcAttributeModificationCollection();
            if (modifyRequest.Attributes != null)
            {
                retVal.Attributes.AddRange(modifyRequest.Attributes);
            }
            retVal.AttributesToLoad = new QcAttributeNameCollection();
            if (attributesToLoad != null)
            {
                retVal.AttributesToLoad.AddRange(attributesToLoad);
            }
            return retVal;
        }

        public QcAttributeModificationCollection Attributes { get; private set; }

        public QcAttributeNameCollection AttributesToLoad { get; private set; }
    }
}
