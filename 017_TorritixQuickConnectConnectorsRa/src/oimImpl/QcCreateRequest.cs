/*
 * Serializable snapshot of a create request, built only by FromICreateRequest. The factory rejects
 * a null request and copies the parent path, name and object type. It fills new collections for
 * the alternative names, attributes and attributes to load, so each collection property is
 * non-null even when its source is null.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
	[Serializable]
	public class QcCreateRequest
	{
        private QcCreateRequest()
		{ }

        public static QcCreateRequest FromICreateRequest(ICreateRequest request, QcAttributeNameCollection attributesToLoad)
		{
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
			
			QcCreateRequest retVal = new QcCreateRequest();
			retVal.ParentPath = request.ParentPath;
			retVal.Name = request.Name;
            // Like the other collections, a request with null AlternativeNames gives an empty
            // list.
            retVal.AlternativeNames = request.AlternativeNames != null ? new List<string>(request.AlternativeNames) : new List<string>();
			retVal.ObjectType = request.ObjectType;
            // The collection is created before the null check, so a request with no attribute list
            // still reads as an empty collection.
            retVal.Attributes = new QcAttributeCollection();
            if (request.Attributes != null)
            {
                retVal.Attributes.AddRange(request.Attributes);
            }
   
            retVal.AttributesToLoad = new QcAttributeNameCollection();
            if (attributesToLoad != null)
            {
                retVal.AttributesToLoad.AddRange(attributesToLoad);
            }
			return retVal;
		}

		public string ParentPath { get; private set; }

		public string Name { get; private set; }

		public IList<string> AlternativeNames { get; private set; }

		public string ObjectType { get; private set; }

        public QcAttributeCollection Attributes { get; private set; }

        public QcAttributeNameCollection AttributesToLoad { get; private set; }
	}
}
