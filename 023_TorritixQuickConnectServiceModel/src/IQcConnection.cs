using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// A QC 2.X Connection is a Connection Parameter and Scope within a QC Connection.
	/// </summary>
	public interface IQcConnection : IDisposable
	{
		/// <summary>
		/// Gets or sets the connection name
		/// </summary>
		string Name
		{get; set;}

		/// <summary>
		/// The ID that identifies the Connection.
		/// </summary>
		Guid Id
		{get;}

        /// <summary>
        /// The ConnectorId that determines what kind of connector is used for 
        /// this connection
        /// </summary>
		string ConnectorId
		{get;}

		/// <summary>
		/// The Connection Parameters for the Connection.
		/// </summary>
		IConnectionParameterCollection ConnectionParameters
		{get;}

		/// <summary>
		/// The Attributes that the Connection uses to Identify connector objects.
		/// </summary>
		QcAttributeNameCollection UniqueIdAttributes
		{get;}

		/// <summary>
		/// An Collection of ContainerNodes that define where the Connection can import and provision connections.
		/// </summary>
		ScopeNodeCollection Scope
		{get;}

		/// <summary>
		/// An Collection of Filters used to determine the set of objects that are imported into or provisioned in the Connection's baseline.
		/// </summary>
		IDictionary<string, Filter> Filters
		{get;}

		///<summary>
		///Returns the cache provider for the current connection
		///</summary>
		IQcConnectionCache Cache
		{get;}

		///<summary>
		///Returns a copmlete set of connection extension handlers
		///wrapped in a single object
		///</summary>
		ConnectionExtensionHandlers ExtensionHandlers
		{ get;}

        /// <summary>
        /// Remote Access Parameters to contact Connector Agent on remote machine
        /// </summary>
	    RemoteAccessParameters RemoteAccessParameters
	    { get; }

		/// <summary>
		/// Whether or not the connection is shared with other QMA services
		/// </summary>
		bool IsShared
		{ get; set; }

		/// <summary>
		/// Specifies how the connection handles duplicate objects
		/// </summary>
		DuplicatesAction DuplicatesProcessing
		{ get; set; }

		/// <summary>
		/// Gets all classes the connector is able to import from its source(and provision to)
		/// </summary>
		IEnumerable<ClassSchemaDefinition> GetClasses();

		/// <summary>
		/// Gets all attributes associated with a particular class which the connector is 
		/// able to import from its source(and provision to).
		/// </summary>
		IEnumerable<AttributeSchemaDefinition> GetAttributes(string className);

		///<summary>
		///Lookup container in the connection by id
		///</summary>
		///<param name="containerId">id of the sought container</param>
		ContainerEntry LookupContainerById(string containerId);

		/// <summary>
		/// lookup a container by it's path.
		/// </summary>
		/// <param name="path">
		/// "/" separated set of moniker attributes for all objects starting at the "Data Source"(exclusive) and ending at 
		/// the sought container including that container's moniker(if it's not the top container of course)
		/// </param>
		ContainerEntry LookupContainerByPath(string path);

		/// <summary>
		/// Two overloads test containment. One checks an ordinary entry and the other checks a
		/// container under the given parent.
		/// </summary>
		bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild);

		bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer);

		/// <summary>
		/// Returns the containers below rootContainer. The shown code does not say whether this
		/// means direct children only.
		/// </summary>
		IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer);

        /// <summary>
        /// Imports a collection of Users from the connector's System.
        /// </summary>
        IEnumerable<SystemEntry> Import( string objectType, QcAttributeNameCollection attributesToLoad );
		
        /// <summary>
		/// Import (reload) data from connector for an already existing SystemEntry
		/// </summary>
		SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad);

		/// <summary>
		/// Creates a new object.
		/// </summary>
		/// <param name="objectType">The object class of the created object. The possible values are determined by the connector capabilities.</param>
		/// <param name="name">The name of the object. See void ConnectorFactory.GetConnectionObjectTypeInfo(string connectorId, string objectType, out List<string> supportedAttributes, out string nameAttribute) for a way to query the name attribute input format.</param>
		/// <param name="parentPath">The parent path of the object. It must not be null or empty or it will result in MissingParentPathException. It is used only if the connector supports containers. 
		/// <para>The parent path should be in the delimited format specified in the connector ui configuration. Typically this is LDAP format, where containers are separated by the forward slash '/' character.</para>
		/// </param>
		/// <param name="attributes">An object representing the set of the attributes and their valuess that should be save in the new object. This paramater should not be null, or the
		/// call will result in a ArgumentNullException. It may be empty.</param>
		/// <param name="attributesToLoad">An object representing the set of the attributes that should load the established values in the new object.
		/// <para>eg. in most cases name attribute and parent path are enough(can be null).</para></param>
		/// <returns>The new object - should contain at least unique ids and parent path if not null.</returns>
		SystemEntry CreateObject(string objectType, string name, string parentPath, QcAttributeCollection attributes, QcAttributeNameCollection attributesToLoad);

		///<summary>
		/// Create a brand new object in the connector's system in the form of a SystemEntry.
		///</summary>
		///<param name="objectType">The object class of the created object. The possible values are determined by the connector capabilities.</param>
		///<param name="attributes">An object representing the set of the attributes and their valuess that should be save in the new object. This paramater should not be null, or the
		/// call will result in a ArgumentNullException. It may be empty.</param>
		///<param name="attributesToLoad">An object representing the set of the attributes that should load the established values in the new object.
		/// <para>eg. in most cases name attribute and parent path can be null etc.</para></param>
		///<returns>The new object - should contain at least unique ids and parent path if not null.</returns>
		SystemEntry CreateObject(string objectType, QcAttributeCollection attributes, QcAttributeNameCollection attributesToLoad);

		///<summary>
		/// Modifies a system object in the form of a SystemEntry.
		///</summary>
		///<param name="targetObject">The object that is being modified.</param>
		///<param name="attributes">An object representing the set of the attribute modifications that should be performed in the modified object. This paramater should not be null, or the
		/// call will result in a ArgumentNullException. It may be empty.</param>
		///<param name="attributesToLoad">An object representing the set of the attributes that should load the established values in the new object after the modification.
		/// <para>eg. in most cases name attribute, ids and parent path can be null etc.</para></param>
		///<returns>The modified object.</returns>
		SystemEntry ModifyObject(SystemEntry targetObject, QcAttributeModificationCollection attributes,
		                         QcAttributeNameCollection attributesToLoad);

		///<summary>
		/// Moves a system object in the form of a SystemEntry within the connector's system.
		///</summary>
		///<param name="targetObject">The object that is being moved.</param>
		///<param name="parentPath">The new parent path where the object will be moved.</param>
		///<param name="attributesToLoad">An object representing the set of the attributes that should load the established values in the new object after the modification.
		/// <para>eg. in most cases name attribute, parent path and ids can be null etc.</para></param>
		///<returns>The modified object.</returns>
		SystemEntry MoveObject(SystemEntry targetObject, string parentPath, QcAttributeNameCollection attributesToLoad);

		///<summary>
		/// Renames a system object in the form of a SystemEntry within the connector's system.
		///</summary>
		///<param name="targetObject">The object that is being modified.</param>
		///<param name="name">The new relative name. The relative name is the part of the fully qualified name (usually unique attribute) that identifies the object within the connector Container. 
		/// <para>See void ConnectorFactory.GetConnectionObjectTypeInfo(string connectorId, string objectType, out List<string> supportedAttributes, out string nameAttribute) for a way to query the name attribute input format.</para></param>
		///<param name="attributesToLoad">An object representing the set of the attributes that should load the established values in the new object after the rename.
		/// <para>eg. in most cases name attribute and ids can be null etc.</para></param>
		///<returns>The modified object.</returns>
		SystemEntry RenameObject(SystemEntry targetObject, string name, QcAttributeNameCollection attributesToLoad);

		///<summary>
		/// Deletes a system object in the form of a SystemEntry within the connector's system.
		///</summary>
		///<param name="targetObject">The object that is being deleted.</param>
		void DeleteObject(SystemEntry targetObject);

        /// <summary>
        /// Takes the password as a plain string, unlike the SecureValue used for dynamic
        /// parameters.
        /// </summary>
        void NotifyPasswordChange(SystemEntry targetObject, string password);

		/// <summary>
		/// Saves the connection parameters.
		/// </summary>
		void SaveConfiguration();
	}
}
