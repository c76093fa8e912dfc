/*
 * Maps an OimSimpleObject into the unified connector model, either as a full SystemEntry with
 * filtered attributes or as a lightweight ContainerEntry; both use the id's XObjectKey as the
 * path.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
    public class OimConverter
    {
        private OimConverter()
        {
        }

		public static SystemEntry OimSimpleObjectToSystemEntry(OimSimpleObject obj, 
			IEnumerable<string> requestedAttributes, OimSchema schema)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

            SystemEntry se = new SystemEntry();
            se.Name = obj.DisplayName;
            se.ObjectType = obj.ObjectClass;

            se.ParentPath = obj.ParentPath;
            se.Path = obj.Id.XObjectKey;

            // XObjectKey is added before any filtering, so it appears even when not requested.
            se.Attributes.Add("XObjectKey", obj.Id.XObjectKey);

            foreach (var attr in obj.Attributes)
            {
                if (AttributeNames.IsSystemAttribute(attr.Key))
                {
                    continue;
                }

                // A null requestedAttributes means every non-system attribute is returned;
                // otherwise names match case-insensitively.
                if (requestedAttributes != null && !requestedAttributes.Contains(attr.Key, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                var qAttr = OimUtils.NewQcAttribute(obj.Id.TableName, attr.Key, attr.Value, schema);
                // Values that NewQcAttribute cannot turn into an attribute are dropped without
                // error.
                if (qAttr == null)
                {
                    continue;
                }

                se.Attributes.Add(qAttr);
            }

			return se;
		}

		public static ContainerEntry OimSimpleObjectToContainerEntry(OimSimpleObject obj)
		{
			if (obj == null)
			{
				// Unlike the SystemEntry conversion, a null object yields null rather than an
				// exception.
				return null;
			}

            ContainerEntry ce = new ContainerEntry();
            ce.ObjectType = obj.ObjectClass;

            ce.Id = obj.Id.XObjectKey;
            ce.Path = obj.Id.XObjectKey;
            ce.DisplayName = obj.DisplayName;

			return ce;
		}
    }
}
