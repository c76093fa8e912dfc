/*
 * Carries the inputs for create and modify operations: the target object id, the full-sync flag
 * passed to the base context, the attribute changes to apply and the attributes to read back
 * afterwards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using VI.DB;
using VI.Base;
using NLog;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
    public class CreateObjectContext : ObjectOperationContext
    {
        /// <summary>
        /// A new object has no key yet, so the target id is built from the object class with an
        /// empty key.
        /// </summary>
        public CreateObjectContext(string objectClass,
                                   QcAttributeCollection attrs,
                                   bool fullSync,
                                   QcAttributeNameCollection attributesToLoad)
            :
            base(OimObjectId.Create(objectClass, string.Empty), fullSync)
        {
            Attributes = new QcAttributeModificationCollection();
            if (attrs != null)
            {
                // Each supplied attribute becomes a Replace modification carrying its name, type
                // and values; a null attrs leaves the collection empty.
                Attributes.AddRange(
                    attrs.Select(a => new QcAttributeModification(a.Name, a.Type, a.Values, QcAttributeOperation.Replace)));
            }

            AttributesToLoad = attributesToLoad;
        }

        public QcAttributeModificationCollection Attributes
        {
            get;
            private set;
        }

        public QcAttributeNameCollection AttributesToLoad
        {
            get;
            private set;
        }
    }

    public class ModifyObjectContext : ObjectOperationContext
    {
        /// <summary>
        /// Set once in the constructor; Attributes returns this same collection instance.
        /// </summary>
        private readonly QcAttributeModificationCollection _attributes;

        public ModifyObjectContext(OimObjectId target,
            QcAttributeModificationCollection attributes, 
            bool fullSync, QcAttributeNameCollection attributesToLoad)
            :base(target, fullSync)
        {
            // Only attributesToLoad is required here; attributes is stored as given, including
            // null.
            if (attributesToLoad == null)
            {
                throw new ArgumentNullException("attributesToLoad");
            }

            _attributes = attributes;
            AttributesToLoad = attributesToLoad;
        }

        public QcAttributeModificationCollection Attributes
        {
            get
            {
                return _attributes;
            }
        }

        public QcAttributeNameCollection AttributesToLoad
        {
            get;
            private set;
        }
    }
}
