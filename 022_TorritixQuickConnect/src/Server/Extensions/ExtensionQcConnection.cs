using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// A connection as the service hands it to extensions while it runs: its settings are those
    /// of the connection configuration, its data is reached through the connector connection the
    /// run has opened, and its cache is the run's connection cache.
    /// </summary>
    internal class ExtensionQcConnection : QcConnection
    {
        private readonly ConnectionContext connectionContext;

        public ExtensionQcConnection(ConnectionContext connectionContext)
        {
            this.connectionContext = connectionContext;
        }

        private Connection Configuration
        {
            get { return connectionContext.Connection; }
        }

        private IQcConnectorConnection Connector
        {
            get { return connectionContext.Connector; }
        }

        public override string Name
        {
            get { return Configuration.Name; }
            set { Configuration.Name = value; }
        }

        public override string Description
        {
            get { return Configuration.Description; }
            set { Configuration.Description = value; }
        }

        public override Guid Id
        {
            get { return Configuration.Id; }
        }

        public override string ConnectorId
        {
            get { return Configuration.ConnectorId; }
        }

        public override IConnectionParameterCollection ConnectionParameters
        {
            get { return Configuration.ConnectionParameters; }
        }

        public override QcAttributeNameCollection UniqueIdAttributes
        {
            get { return Configuration.UniqueIdAttributes; }
        }

        public override ScopeNodeCollection Scope
        {
            get { return Configuration.Scope; }
        }

        public override IDictionary<string, Filter> Filters
        {
            get { return Configuration.Filters; }
        }

        public override IQcConnectionCache Cache
        {
            get { return connectionContext.Cache; }
        }

        public override ConnectionExtensionHandlers ExtensionHandlers
        {
            get { return Configuration.ExtensionHandlers; }
        }

        public override RemoteAccessParameters RemoteAccessParameters
        {
            get { return new RemoteAccessParameters(Configuration.RemoteAccessParameters); }
        }

        public override bool IsShared
        {
            get { return Configuration.IsShared; }
            set { Configuration.IsShared = value; }
        }

        /// <summary>
        /// Kept as the connection's duplicate anchor strategy, as the API connection keeps it.
        /// </summary>
        public override DuplicatesAction DuplicatesProcessing
        {
            get
            {
                switch (Configuration.DupAnchorStrategy)
                {
                    case AnchorStrategy.Merge:
                        return DuplicatesAction.Merge;
                    case AnchorStrategy.Last:
                        return DuplicatesAction.UseMostRecent;
                    default:
                        return DuplicatesAction.ReturnError;
                }
            }
            set
            {
                switch (value)
                {
                    case DuplicatesAction.Merge:
                        Configuration.DupAnchorStrategy = AnchorStrategy.Merge;
                        break;
                    case DuplicatesAction.UseMostRecent:
                        Configuration.DupAnchorStrategy = AnchorStrategy.Last;
                        break;
                    default:
                        Configuration.DupAnchorStrategy = AnchorStrategy.Error;
                        break;
                }
            }
        }

        public override IEnumerable<ClassSchemaDefinition> GetClasses()
        {
            return Connector.GetClasses();
        }

        public override IEnumerable<AttributeSchemaDefinition> GetAttributes(string className)
        {
            return Connector.GetAttributes(className);
        }

        public override ContainerEntry LookupContainerById(string containerId)
        {
            return Connector.LookupContainerById(containerId);
        }

        public override ContainerEntry LookupContainerByPath(string path)
        {
            return Connector.LookupContainerByPath(path);
        }

        public override bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            return Connector.IsParent(parentContainer, possibleChild);
        }

        public override bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            return Connector.IsParent(parentContainer, possibleChildContainer);
        }

        public override IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            return Connector.GetChildren(rootContainer);
        }

        /// <summary>
        /// Imports the objects of the type that lie in the connection's scope and pass its filter
        /// for that type.
        /// </summary>
        public override IEnumerable<SystemEntry> Import(string objectType, QcAttributeNameCollection attributesToLoad)
        {
            var context = new ImportContext { ObjectType = objectType };
            if (attributesToLoad != null)
            {
                context.AttributesToLoad.AddRange(attributesToLoad);
            }
            foreach (ScopeNode scopeNode in Configuration.Scope)
            {
                context.ScopeConfiguration.Add(new ScopeEntry(Connector.LookupContainerById(scopeNode.Container.ContainerId), scopeNode.Type));
            }

            Filter filter;
            if (!Configuration.Filters.TryGetValue(objectType, out filter) || filter == null)
            {
                foreach (SystemEntry entry in Connector.Import(context))
                {
                    yield return entry;
                }
                yield break;
            }

            using (var extensionProcessor = new QcExtensionCommandProcessor())
            {
                var filterCalculator = new FilterCalculator(filter, extensionProcessor, Configuration.UniqueIdAttributes, null, null);
                foreach (SystemEntry entry in Connector.Import(context))
                {
                    if (filterCalculator.MeetFilter(entry))
                    {
                        yield return entry;
                    }
                }
            }
        }

        public override SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            return Connector.ReimportObject(objectToReimport, attributesToLoad);
        }

        public override SystemEntry CreateObject(string objectType, string name, string parentPath, QcAttributeCollection attributes, QcAttributeNameCollection attributesToLoad)
        {
            var request = new ProvisionRequest { ObjectType = objectType, Name = name, ParentPath = parentPath };
            if (attributes != null)
            {
                foreach (QcAttribute attribute in attributes)
                {
                    request.Attributes.Add(attribute);
                }
            }
            return Connector.Create(new Request(request), attributesToLoad);
        }

        public override SystemEntry CreateObject(string objectType, QcAttributeCollection attributes, QcAttributeNameCollection attributesToLoad)
        {
            return CreateObject(objectType, null, null, attributes, attributesToLoad);
        }

        public override SystemEntry ModifyObject(SystemEntry targetObject, QcAttributeModificationCollection attributes, QcAttributeNameCollection attributesToLoad)
        {
            var request = new UpdateRequest();
            if (attributes != null)
            {
                request.Attributes.AddRange(attributes);
            }
            return Connector.Modify(targetObject, new Request(request), attributesToLoad);
        }

        public override SystemEntry MoveObject(SystemEntry targetObject, string parentPath, QcAttributeNameCollection attributesToLoad)
        {
            return Connector.Move(targetObject, new UpdateRequest { ParentPath = parentPath }, attributesToLoad);
        }

        public override SystemEntry RenameObject(SystemEntry targetObject, string name, QcAttributeNameCollection attributesToLoad)
        {
            return Connector.Rename(targetObject, new UpdateRequest { Name = name }, attributesToLoad);
        }

        public override void DeleteObject(SystemEntry targetObject)
        {
            Connector.Delete(targetObject);
        }

        /// <summary>
        /// Saves the new password of the object as an incoming request of this connection for the
        /// password synchronization.
        /// </summary>
        public override void NotifyPasswordChange(SystemEntry targetObject, string newPassword)
        {
            string anchor = targetObject.CreateAnchor(Configuration.UniqueIdAttributes).ToString("B");
            Managers.PasswordSynchronizationManager.SaveIncomingRequest(DateTime.UtcNow, anchor, targetObject.ObjectType, newPassword, Configuration.Id);
        }

        public override void SaveConfiguration()
        {
            Torritix.QuickConnect.ConfigurationManagers.ConfigManagers.ConnectionConfigManager.SaveConnection(Configuration);
        }

        /// <summary>
        /// The connector connection belongs to the run, which closes it.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
