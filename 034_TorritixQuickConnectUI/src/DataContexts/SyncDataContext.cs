/*
 * Holds the pair of source and target ConnectionData and the object type selected on each side.
 * From these it derives the class schema, a printable name and the attribute list for each side.
 * Swapping a side's connection data disposes the old data, raises change notifications and picks a
 * new default class through DefaultClassSelectionHelper, using the old class and the other side's
 * class. Setting a class schema only stores its name in the abstract object type property, so the
 * getters always look the schema up again in the current connector's class collection. It can also
 * find or create a linked object-type pair in LocalConfiguration for the current selection.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System.Windows.Media;
using System.Windows;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.DataContexts
{
    public abstract class SyncDataContext : Notifier, IDisposable
    {
        /// <summary>
        /// Placeholders used before any real connection is chosen. Both stay null if the static
        /// constructor runs with no WPF Application, for example outside the UI.
        /// </summary>
        private static readonly ConnectionData EmptySourceConnectionData;

        private static readonly ConnectionData EmptyTargetConnectionData;

        static SyncDataContext()
        {
            if (Application.Current != null)
            {
                // TryFindResource returns null when the key is missing, and the "as" cast also
                // yields null for a resource that is not an ImageSource, so the placeholder may
                // end up with no icon.
                EmptySourceConnectionData = new EmptyConnectionData(Application.Current.TryFindResource("icon_SourceCS") as ImageSource);
                EmptyTargetConnectionData = new EmptyConnectionData(Application.Current.TryFindResource("icon_TargetCS") as ImageSource);
            }
        }

        /// <summary>
        /// The field initializers run before either constructor body. The two-connection
        /// constructor then replaces both placeholders, while the parameterless one keeps them.
        /// </summary>
        private ConnectionData sourceConnectionData = EmptySourceConnectionData;

        private ConnectionData targetConnectionData = EmptyTargetConnectionData;
        
        public SyncDataContext(Connection sourceConnection, Connection targetConnection)
        {
            sourceConnectionData = new CommonConnectionData(sourceConnection);
            targetConnectionData = new CommonConnectionData(targetConnection);
        }

        public SyncDataContext()
        {
        }

        public abstract string SourceObjectType { get; protected set; }

        public abstract string TargetObjectType { get; protected set; }

        public virtual ConnectionData SourceConnectionData
        {
            get { return sourceConnectionData; }

            set 
            {
                // The old data and the current class are captured before the field changes,
                // because SourceClassSchema reads through SourceConnectionData and would otherwise
                // resolve against the new connector.
                var disposeCandidate = sourceConnectionData;
                var currentSchemaClass = SourceClassSchema;
                sourceConnectionData = value; 
                // The old data is disposed only after the new value is in place. Assigning the
                // same instance again disposes the data that stays in use.
                DisposeConnectionData(disposeCandidate);
                Notify("SourceConnectionData");
                // Passing the other side's schema lets the helper consider the opposite selection
                // when it picks a default. The assignment raises the object type and schema
                // notifications.
                SourceClassSchema = DefaultClassSelectionHelper.GetDefaultClassSchema(value, currentSchemaClass, TargetClassSchema);
            }
        }

        public virtual ConnectionData TargetConnectionData
        {
            get { return targetConnectionData; }

            set
            {
                var disposeCandidate = targetConnectionData;
                var currentSchemaClass = TargetClassSchema;
                targetConnectionData = value;
                DisposeConnectionData(disposeCandidate);
                Notify("TargetConnectionData");
                TargetClassSchema = DefaultClassSelectionHelper.GetDefaultClassSchema(value, currentSchemaClass, SourceClassSchema);
            }
        }

        public ClassSchemaDefinition SourceClassSchema
        {
            get
            {
                var classCollection = SourceConnectionData.ConnectorSchemaClasses;
                var objectType = SourceObjectType;

                // Returns null when the connector has no class collection, which is the case for
                // the empty placeholder, or when no type is selected. It also returns null when
                // the stored name is not in the collection.
                if (classCollection == null || string.IsNullOrEmpty(objectType))
                {
                    return null;
                }

                ClassSchemaDefinition retVal = null;
                classCollection.TryGetValue(SourceObjectType, out retVal);
                
                return retVal;
            }

            set
            {
                // A null schema clears the selection to an empty string rather than null. Both
                // empty and null count as "no type" in the getters.
                SourceObjectType = value == null ? string.Empty : value.Name;
                Notify("SourceObjectType");
                Notify("SourcePrintableObjectType");
                Notify("SourceClassSchema");
            }
        }

        public ClassSchemaDefinition TargetClassSchema
        {
            get
            {
                var classCollection = TargetConnectionData.ConnectorSchemaClasses;
                var objectType = TargetObjectType;

                if (classCollection == null || string.IsNullOrEmpty(objectType))
                {
                    return null;
                }


                ClassSchemaDefinition retVal = null;
                classCollection.TryGetValue(TargetObjectType, out retVal);
                return retVal;
            }

            set
            {
                TargetObjectType = value == null ? string.Empty : value.Name;
                Notify("TargetObjectType");
                Notify("TargetPrintableObjectType");
                Notify("TargetClassSchema");
            }
        }

        public string SourcePrintableObjectType
        {
            get
            {
                return SchemaRepresentationHelper.GetClassRepresentation(SourceObjectType, SourceClassSchema);
            }
        }

        public string TargetPrintableObjectType
        {
            get
            {
                return SchemaRepresentationHelper.GetClassRepresentation(TargetObjectType, TargetClassSchema);
            }
        }

        /// <summary>
        /// Each read calls GetAttributes again, so each binding or caller pays for a separate
        /// connector fetch under a splash.
        /// </summary>
        public AttributeSchemaCollection SourceSchemaAttributes
        {
            get
            {
                AttributeSchemaCollection retVal = null;
                if (SourceConnectionData != null && SourceClassSchema != null)
                {
                    retVal = SourceConnectionData.GetAttributes(SourceClassSchema.Name);
                }

                return retVal;
            }
        }

        public AttributeSchemaCollection TargetSchemaAttributes
        {
            get
            {
                AttributeSchemaCollection retVal = null;
                if (TargetConnectionData != null && TargetClassSchema != null)
                {
                    retVal = TargetConnectionData.GetAttributes(TargetClassSchema.Name);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Only CommonConnectionData instances are touched, so placeholder sides are skipped.
        /// </summary>
        public void EnsureConnectedAndSchemasCached()
        {
            EnsureConnectedAndSchemaCached(sourceConnectionData);
            EnsureConnectedAndSchemaCached(targetConnectionData);
        }

        /// <summary>
        /// Disposes whichever data is current on each side. Data that is not IDisposable is
        /// ignored.
        /// </summary>
        public void Dispose()
        {
            DisposeConnectionData(sourceConnectionData);
            DisposeConnectionData(targetConnectionData);
        }

        private static void DisposeConnectionData(ConnectionData connectionData)
        {
            var disposableConnectionData = connectionData as IDisposable;

            if (disposableConnectionData != null)
            {
                disposableConnectionData.Dispose();
            }
        }

        private static void EnsureConnectedAndSchemaCached(ConnectionData connectionData)
        {
            var communicationConnectionData = connectionData as CommonConnectionData;

            if (communicationConnectionData != null)
            {
                communicationConnectionData.EnsureConnectedAndSchemaCached();
            }
        }

        /// <summary>
        /// Returns null with isNew set to false unless both sides have a Connection and a non-empty
        /// object type. Placeholders have no Connection, so they always take this path.
        /// </summary>
        public LinkedObjectTypesPair CreateOrFindLinkedObjectTypesPair(out bool isNew)
        {
            var sourceConnection = SourceConnectionData.Connection;
            var targetConnection = TargetConnectionData.Connection;
            var sourceObjectType = SourceObjectType;
            var targetObjectType = TargetObjectType;

            if (sourceConnection == null || targetConnection == null || string.IsNullOrEmpty(sourceObjectType) || string.IsNullOrEmpty(targetObjectType))
            {
                isNew = false;
                return null;
            }

            // This call also sets isNew, but the next call overwrites it. The caller therefore
            // sees only whether the object-type pair was created.
            LinkedConnectionsPair linkedPair = LinkedConnectionsPairUtils.GetExistingOrCreateNewItem(LocalConfiguration.GetLinkedConnectionsPairs(), sourceConnection.Id, targetConnection.Id, out isNew);

            var retVal = linkedPair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(sourceConnection.Id, targetConnection.Id, sourceObjectType, targetObjectType, out isNew);

            // When a new object-type pair was added, the whole connections pair is stored back
            // through SetItemData.
            if (isNew)
            {
                LocalConfiguration.LinkedPairs.SetItemData(linkedPair, true);
            }

            return retVal;
        }

        private class EmptyConnectionData : ConnectionData
        {
            public EmptyConnectionData(ImageSource defaultIcon)
            {
                this.defaultIcon = defaultIcon;
            }

            private readonly ImageSource defaultIcon;

            public override ImageSource ConnectorIcon
            {
                get
                {
                    return defaultIcon;
                }
            }
        }
    }
}
