using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Exposes Connector information for display in the QC's Connector Factory and Connection Factory.
	/// </summary>
	public interface IQcConnectorInfo
	{
		/// <summary>
		/// Returns the Identifier of the Connector.
		/// </summary>
		string Id 
		{get;}

		/// <summary>
		/// A localized string describing the connector.
		/// format comment The description of a connector.
		/// </summary>
		string Description
		{get;}

		/// <summary>
		/// A localized string of the name of the connector.
		/// format comment The Name of a connector.
		/// </summary>
		string Name
		{get;}

		/// <summary>
		/// UIConfiguration
		/// </summary>
		ConnectorUIConfiguration UIConfiguration
		{ get; }

		/// <summary>
		/// The name of the file that implements the connector
		/// </summary>
		string ConnectorPath
		{ get; }

		/// <summary>
		/// Returns the Version of the Connector. 
		/// </summary>
		string Version
		{get;}

		/// <summary>
		/// Has the version of the Connector been explicitly specified.  This flag is typically only true when using a custom connector. 
		/// </summary>
		bool IsVersionExplicitlySpecified
		{get;}

		/// <summary>
		/// Returns the Connector Pack that the Connector is a part of.
		/// </summary>
		string ConnectorPack
		{get;}

		/// <summary>
		/// Has the Connector Pack of the Connector been explicitly specified.  This flag is typically only true when using a custom connector. 
		/// </summary>
		bool IsConnectorPackExplicitlySpecified
		{get;}

		/// <summary>
		/// Does this connector use the synchronization engine?
		/// </summary>
		bool IsSyncEngineConnector
		{get;}

        /// <summary>
        /// Returns the Version of the Connector Pack that the Connector is a part of.
        /// </summary>
        string ConnectorPackVersion
        { get; }

        /// <summary>
		/// Has the version of the Connector Pack been explicitly specified.  This flag is typically only true when using a custom connector. 
		/// </summary>
		bool IsConnectorPackVersionExplicitlySpecified
		{get;}

		/// <summary>
		/// The name of the assembly that implements the connector (Connector.dll)
		/// </summary>
		string ImplementationDll
		{get;}

		/// <summary>
		/// The fully qualified name of the type implementing the connector type
		/// </summary>
		string ImplementationType
		{get;}

		/// <summary>
		///A static string array of unique identifier attribute names that identifiy the connector group of named object.
		/// Each of these attributes when used together is a set of attributes that uniquely identify an object in the connector. For example, an Exchange connector might have s set of attribuites like the msExchHomeServerName, unicode, or LegacyExchangeDN that when used together in the unique identifier would uniquely identify that particular object within the connector.
		///</summary>
		IList<string> UniqueID
		{get;}

		/// <summary>
		/// True if the connector supports the changing of the unique identifier.
		/// </summary>
		bool CanChangeUniqueID
		{get;}

		/// <summary>
		/// Determines whether the connector supports user names (QcSupportsName). This defines the class of QcSupportsName and can therefore be used
		/// as a 'QcSupportsName(SupportsNames).
		/// </summary>
		bool SupportsNames
		{get;} 
    
		/// <summary>
		/// Determines which ObjectTypes a Connector supports names for.
		/// </summary>
		ICollection<string> SupportsNamesExceptObjectTypes
		{get;}
    
		/// <summary>
		/// Determines if the connector supports Provisioning Names (User_Name). 
		/// </summary>
		bool SupportsProvisionNames
		{get;}

		/// <summary>
		/// Determines whether the connector supports containers (ie. Active Directory)(QcSupportsContainers).
		/// </summary>
		bool SupportsContainers
		{get;}
    
		/// <summary>
		/// Determines for which ObjectTypes a Connector supports the use of Containers.
		/// </summary>
		ICollection<string> SupportsContainersExceptObjectTypes
		{get;}
    
		/// <summary>
		/// Returns True of the Connector supports the Move(QcSupportsCommand(Move)) and Move As(QcSupportsCommand(MoveAs)) handling methods.
		/// </summary>
		bool SupportsMove
		{get;}
    
		/// <summary>
		/// Returns True of the Connector supports the Rename (QcSupportsCommand(Rename))handling method. This is mandatory for connectors which support rename.
		/// </summary>
		bool SupportsRename
		{get;}

		/// <summary>
		/// Returns True of the Connector supports exporting objects to its system.
		/// </summary>
		bool SupportsExport
		{get;}

		/// <summary>
		/// Returns True of the Connector supports the Delta Import (QcSupportsCommand(Import)) baseline processing method.
		/// </summary>
		bool SupportsDeltaImport
		{get;}

		/// <summary>
		/// Returns True if the Connector accepts and implements a sync status handler.
		/// </summary>
		bool SupportsSyncStatusHandler
		{get;}

		/// <summary>
		/// At this point, can the connector be a target of password sync?
		/// </summary>
		bool CanBePasswordSyncTarget
		{get;}
    
		/// <summary>
		/// The boolean value controlling whether Password Sync is on by default or off by default. If true, then the default is Password Sync off.
		/// </summary>
		bool PasswordSyncIsOnByDefault
		{get;}

		/// <summary>
		/// Enumeration of strings that define which object types support password sync control as a source of the password sync workflow, and whether this feature is on by default or off by default.
		/// 
		/// </summary>
		IDictionary<string, PasswordSourceConfigurationEntry> PasswordsSourceConfiguration
		{get;}
    
		/// <summary>
		/// Enumeration of strings that define which object types support password sync control as a target of the password sync workflow, and whether this feature is on by default or off by default.
		/// </summary>
		IDictionary<string, PasswordConfigurationEntry> PasswordsConfiguration
		{get;}

		/// <summary>
		/// Attribute values containing Account Control Settings.
		/// </summary>
		IDictionary<string, AccountControlConfigurationEntry> AccountControlConfiguration
		{get;}

        /// <summary>
        /// Indicates if a connector supports the various deprovision options on a per object class basis.
        /// </summary>
        IDictionary<string, DeprovisionConfigurationEntry> DeprovisionConfiguration
        { get; }

        /// <summary>
        /// License Restrictions on connector.
        /// </summary>
        IDictionary<string, LicenseConfigurationEntry> LicenseConfigurationEntries
        { get; }

        /// <summary>
        /// These describe the parameters a connection of this connector expects. They relate to
        /// IQcConnection.ConnectionParameters.
        /// </summary>
        IEnumerable<ConnectionParameterDefinition> ConnectionParameterDefinitions
        { get; }

        /// <summary>
        /// Connection Points is optional for connectors, MDB, Notes machine-specific registry settings.
        /// </summary>
        bool SupportsConnectionPoints
        { get; }

        /// <summary>
        /// Returns true if the Connector cannot be configured or used before a license string has been entered in the connector type manager
        /// </summary>
        bool IsNotLicensed
        { get; }


        /// <summary>
        /// This is only a capability flag. Nothing shown says what a cascade import does.
        /// </summary>
        bool SupportsCascadeImport
        { get; }

        /// <summary>
        /// Determines whether a connection based on a connector can be shared with other QMA services/components
        /// </summary>
		bool SupportsSharing
		{
			// Only a getter is declared. Sharing support is fixed by the connector, while
			// IQcConnection.IsShared can be set per connection.
			get;
		}

		/// <summary>
		/// Returns True if the Connector supports multithreading.
		/// </summary>
		bool SupportsMultithreading
		{get;}

	    /// <summary>
	    /// Splits src on ';' into a collection. Empty entries and trimming are left to the
	    /// implementation.
	    /// </summary>
	    ICollection<string> GetListFromSemicolonSeparatedString(string src);

	    /// <summary>
	    /// Redeclaring ToString forces implementers to provide it, but every object already has it
	    /// through System.Object.
	    /// </summary>
	    string ToString();
	}
}
