using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Defines a Quick Connect connection.
    /// </summary>
    public abstract class QcConnection : IQcConnection, IDisposable
    {
        /// <summary>
        /// Gets or sets the user defined name as defined by the IQcConnectionMetadata.
        /// </summary>
        public abstract string Name
        {
            // Implementations define how the name is stored and whether it is checked.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user defined description as defined by the IQcConnectionMetadata.
        /// </summary>
        public abstract string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the unique ID of the connection as defined by the IQcConnectionMetadata.
        /// </summary>
        public abstract Guid Id
        {
            get;
        }

        /// <summary>
        /// Gets the unique ID of the ConnectorInfo as defined by the IQcConnectionMetadata.
        /// </summary>
        public abstract string ConnectorId
        {
            get;
        }

        /// <summary>
        /// Gets the collection of connection parameters as defined by the IQcConnectionMetadata.
        /// </summary>
        public abstract IConnectionParameterCollection ConnectionParameters
        {
            get;
        }

        /// <summary>
        /// Gets the object for the list of search criteria to use when searching for identifying attributes as defined by the IQcConnectionMetadata.
        /// </summary>
        public abstract QcAttributeNameCollection UniqueIdAttributes
        {
            get;
        }

        /// <summary>
        /// Gets the list of scope nodes using the format specified by the IQcConnectionMetadata.
        /// </summary>
        public abstract ScopeNodeCollection Scope
        {
            get;
        }

        /// <summary>
        /// Gets the list of filters and their status as defined by the connector type and user's OU selection.
        /// </summary>
        public abstract IDictionary<String, Filter> Filters
        {
            get;
        }

        /// <summary>
        /// Gets the cache that exposes methods to manipulate the connection cache.
        /// </summary>
        public abstract IQcConnectionCache Cache
        {
            get;
        }

        /// <summary>
        /// Gets the container for all extension handlers associated with this connection as defined by the IQcConnectionMetadata.
        /// </summary>
        public abstract ConnectionExtensionHandlers ExtensionHandlers
        {
            get;
        }

        /// <summary>
        /// Gets the container for all remote access parameters defined in the IQcConnectionMetadata.
        /// </summary>
        public abstract RemoteAccessParameters RemoteAccessParameters
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Shared Connection setting of the connection as defined by the IQcConnectionMetadata.
        /// </summary>
        public abstract bool IsShared
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Duplicates Handler setting of the connection as defined by the IQcConnectionMetadata.
        /// </summary>
        public abstract DuplicatesAction DuplicatesProcessing
        {
            get;
            set;
        }

        /// <summary>
        /// Retrives the list of schema classes supported by the connector.
        /// </summary>
        /// <returns>Returns list of supported classes.</returns>
        public abstract IEnumerable<ClassSchemaDefinition> GetClasses();

        /// <summary>
        /// Retrieves list of schema attributes supported by the connector given a class schema.
        /// </summary>
        /// <param name="className">Class name for which to obtain available attributes.</param>
        /// <returns>Returns list of attributes.</returns>
        /// <exception cref="System.ArgumentException">Thrown when the className is not one of the classes returned by GetClasses().</exception>
        public abstract IEnumerable<AttributeSchemaDefinition> GetAttributes(String className);

        /// <summary>
        /// Retrieves a container by its unique id.
        /// </summary>
        /// <returns>Returns container requested or NULL if container is not found.</returns>
        public abstract ContainerEntry LookupContainerById(String containerId);

        /// <summary>
        /// Retrieves a container by its unique path.
        /// </summary>
        /// <returns>Returns container requested or NULL if container is not found.</returns>
        public abstract ContainerEntry LookupContainerByPath(String path);

        /// <summary>
        /// Determines if a systemEntry object is a child of the specified parent container.
        /// </summary>
        /// <param name="parentContainer">Parent container to check child against.</param>
        /// <param name="possibleChild">System entry object to check.  To test a container object, pass it in as a system entry using a smart cast: (SystemEntry)possibleChildContainer </param>
        /// <returns>Returns true when object is a child of the specified container.</returns>
        public abstract Boolean IsParent(ContainerEntry parentContainer, SystemEntry possibleChild);

        /// <summary>
        /// Determines if a containerEntry object is a child of the specified parent container.
        /// 
        /// Overloaded to provide container specific functionality.
        /// </summary>
        /// <param name="parentContainer">Parent container to check child against.</param>
        /// <param name="possibleChildContainer">System container object to check.</param>
        /// <returns>Returns true when object is a child of the specified container.</returns>
        public abstract Boolean IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer);

        /// <summary>
        /// Retrieves a collection of children containers from the specified root.
        /// </summary>
        /// <param name="rootContainer">Root container to look for children.</param>
        /// <returns>Enumeration of child containers.</returns>
        public abstract IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer);

        /// <summary>
        /// Retrieves objects of a specified object type from the target system. The provided collection of
        /// attributes to load will cause the corresponding attributes to be retrieved from the target system.
        /// 
        /// This call will not use the connection cache.
        /// </summary>
        /// <param name="objectType">Name of the target object type to query from the target connected system.  Objects that don't match the provided object type will be ignored.</param>
        /// <param name="attributesToLoad">Name QcAttribute collection of attribute names to retrieve in the query. Optional.</param>
        /// <returns>Returns enumeration of entries retrieved from the target system.</returns>
        public abstract IEnumerable<SystemEntry> Import(String objectType, QcAttributeNameCollection attributesToLoad);

        /// <summary>
        /// Retrieves a new and updated copy of an object from the target system. The provided collection of
        /// attributes to load will cause the corresponding attributes to be retrieved from the target system.
        /// 
        /// This call will not use the connection cache.
        /// </summary>
        /// <param name="objectToReimport">System entry that needs to be reimported or refreshed.</param>
        /// <param name="attributesToLoad">Name QcAttribute collection of attribute names to retrieve in the query. Optional.</param>
        /// <returns>Returns retrieved object from the target system.</returns>
        public abstract SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad);

        /// <summary>
        /// Creates a new instance of a specified object in the target system as defined by the collection of provided attributes.
        /// Returns an object within the target system cache if the target system supports caching.
        /// 
        /// Required attributes as defined by the connection's configuration should be provided with values when
        /// calling the Create method.
        /// </summary>
        /// <param name="objectType">Object type to be created in the target system.</param>
        /// <param name="name">Name of the object to be created.</param>
        /// <param name="parentPath">Parent container the object should be created under.</param>
        /// <param name="attributes">Collection of QcAttributes which, with the exception of the parentPath and name attributes, are located within the specified parent container.</param>
        /// <param name="attributesToLoad">Name of attributes to read from the newly created object. An object containing the specified attributes will be returned.</param>
        /// <returns>Returns retrieved object from the target system.</returns>
        public abstract SystemEntry CreateObject(String objectType, String name, String parentPath, QcAttributeCollection attributes, QcAttributeNameCollection attributesToLoad);

        /// <summary>
        /// Creates a new instance of a specified object in the target system as defined by the collection of provided attributes.
        /// Returns an object within the target system cache if the target system supports caching.
        /// 
        /// Required attributes as defined by the connection's configuration should be provided with values when
        /// calling the Create method.
        /// </summary>
        /// <param name="objectType">Object type to be created in the target system.</param>
        /// <param name="attributes">Collection of QcAttributes which, with the exception of the parentPath and name attributes, are located within the specified parent container.</param>
        /// <param name="attributesToLoad">Name of attributes to read from the newly created object. An object containing the specified attributes will be returned.</param>
        /// <returns>Returns retrieved object from the target system.</returns>
        public abstract SystemEntry CreateObject(String objectType, QcAttributeCollection attributes, QcAttributeNameCollection attributesToLoad);

        /// <summary>
        /// Modifies an existing object in the target system. If attributes not provided do not have any modifications, then they are left as is.
        /// Returns an object within the target system cache if the target system supports caching.
        /// </summary>
        /// <param name="targetObject">Existing target system object to modify.</param>
        /// <param name="attributes">Collection of QcAttributeModification commands to apply against the target object.  If not provided default values of "Replace" shall be used.</param>
        /// <param name="attributesToLoad">Name of attributes to read from the newly created object. An object containing the specified attributes will be returned.</param>
        /// <returns>Returns retrieved object from the target system.</returns>
        public abstract SystemEntry ModifyObject(SystemEntry targetObject, QcAttributeModificationCollection attributes, QcAttributeNameCollection attributesToLoad);

        /// <summary>
        /// Moves an existing object in the target system to a new container location and returns an object within the target system cache if the target system supports caching.
        /// </summary>
        /// <param name="targetObject">Existing target system object to modify.</param>
        /// <param name="parentPath">Full path to the new parent container.</param>
        /// <param name="attributesToLoad">Name of attributes to read from the newly created object. An object containing the specified attributes will be returned.</param>
        /// <returns>Returns reread object entry from the target system.</returns>
        public abstract SystemEntry MoveObject(SystemEntry targetObject, String parentPath, QcAttributeNameCollection attributesToLoad);

        /// <summary>
        /// Renames an existing object in the target system and returns an object within the target system cache if the target system supports caching.
        /// </summary>
        public abstract SystemEntry RenameObject(SystemEntry targetObject, String name, QcAttributeNameCollection attributesToLoad);

        /// <summary>
        /// Deletes and object in the target system.
        /// </summary>
        /// <param name="targetObject">Target object to be deleted.</param>
        public abstract void DeleteObject(SystemEntry targetObject);

        /// <summary>
        /// Notifies the connection whenever a password change is successful.
        /// </summary>
        /// <param name="targetObject">Target object whose password was changed.</param>
        /// <param name="newPassword">The string value of a the new password that was provided to the recent password change operation.</param>
        public abstract void NotifyPasswordChange(SystemEntry targetObject, String newPassword);

        /// <summary>
        /// Saves the current configuration of the connection.
        /// </summary>
        public abstract void SaveConfiguration();

        /// <summary>
        /// Releases any managed and unmanaged resources that were created by this instance.
        /// </summary>
        public abstract void Dispose();
    }
}
