/*
 * Holds the identifying and descriptive strings of one container as a data contract. DataMember
 * sits on the private backing fields, so the serializer reads and writes those fields directly
 * rather than going through the plain get/set properties.
 */
using System;
using System.Runtime.Serialization;

namespace JalneBex.ConnectorModel
{
	[Serializable]
	[DataContract]
	public class ContainerEntry
		{
			[DataMember]
			string _id;

			public string Id
			{
				get { return _id; }
				set { _id = value; }
			}

			[DataMember]
			string _displayName;

			public string DisplayName
			{
				get { return _displayName; }
				set { _displayName = value; }
			}

			[DataMember]
			string _objectType;

			public string ObjectType
			{
				get { return _objectType; }
				set { _objectType = value; }
			}

			[DataMember]
			string _path;

			public string Path
			{
				get { return _path; }
				set { _path = value; }
			}

			/// <summary>
			/// This field and Description start as an empty string rather than null when an entry
			/// is built with new.
			/// </summary>
			[DataMember]
			string _parentPrintablePath = String.Empty;

			public string ParentPrintablePath
			{
				get { return _parentPrintablePath; }
				set { _parentPrintablePath = value; }
			}

			[DataMember]
			string _description = String.Empty;

			public string Description
			{
				get { return _description; }
				set { _description = value; }
			}
		}
}
