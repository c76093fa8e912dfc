using System;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Says that a mapping pair shares its mapped objects with another pair: which pair
	/// (SharedLinkedConnectionsPairId, SharedLinkedObjectTypesPairId) and which of that pair's
	/// connections stands for each of this pair's two connections.
	/// </summary>
	public class SharedMappingSettings : IdentifiedConfigurationObject<SharedMappingSettings>
	{
		private const string sharedMappingSettingsTag = "sharedMappingSettings";
		private const string idAttributeName = "id";
		private const string sharedLinkedConnectionsPairIdAttributeName = "sharedLinkedConnectionsPairId";
		private const string sharedLinkedObjectTypesPairIdAttributeName = "sharedLinkedObjectTypesPairId";
		private const string sharedConnection1IdAttributeName = "sharedConnection1Id";
		private const string sharedConnection2IdAttributeName = "sharedConnection2Id";

		private readonly LinkedObjectTypesPair parent;

		public SharedMappingSettings()
		{
		}

		internal SharedMappingSettings(LinkedObjectTypesPair parent)
		{
			this.parent = parent;
		}

		public Guid LinkedObjectTypesPairId
		{
			get { return parent != null ? parent.Id : Guid.Empty; }
		}

		public Guid Connection1Id
		{
			get { return parent != null ? parent.Connection1Id : Guid.Empty; }
		}

		public Guid Connection2Id
		{
			get { return parent != null ? parent.Connection2Id : Guid.Empty; }
		}

		public Guid SharedLinkedConnectionsPairId { get; set; }

		public Guid SharedLinkedObjectTypesPairId { get; set; }

		/// <summary>
		/// The connection of the shared pair that stands for Connection1Id.
		/// </summary>
		public Guid SharedConnection1Id { get; set; }

		/// <summary>
		/// The connection of the shared pair that stands for Connection2Id.
		/// </summary>
		public Guid SharedConnection2Id { get; set; }

		public override void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element || reader.Name != sharedMappingSettingsTag)
					continue;

				if (reader.MoveToAttribute(idAttributeName))
					Id = new Guid(reader.ReadContentAsString());
				if (reader.MoveToAttribute(sharedLinkedConnectionsPairIdAttributeName))
					SharedLinkedConnectionsPairId = new Guid(reader.ReadContentAsString());
				if (reader.MoveToAttribute(sharedLinkedObjectTypesPairIdAttributeName))
					SharedLinkedObjectTypesPairId = new Guid(reader.ReadContentAsString());
				if (reader.MoveToAttribute(sharedConnection1IdAttributeName))
					SharedConnection1Id = new Guid(reader.ReadContentAsString());
				if (reader.MoveToAttribute(sharedConnection2IdAttributeName))
					SharedConnection2Id = new Guid(reader.ReadContentAsString());
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(sharedMappingSettingsTag);
			writer.WriteAttributeString(idAttributeName, Id.ToString("B"));
			writer.WriteAttributeString(sharedLinkedConnectionsPairIdAttributeName, SharedLinkedConnectionsPairId.ToString("B"));
			writer.WriteAttributeString(sharedLinkedObjectTypesPairIdAttributeName, SharedLinkedObjectTypesPairId.ToString("B"));
			writer.WriteAttributeString(sharedConnection1IdAttributeName, SharedConnection1Id.ToString("B"));
			writer.WriteAttributeString(sharedConnection2IdAttributeName, SharedConnection2Id.ToString("B"));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads one settings element of the given pair; the reader ends on its end tag.
		/// </summary>
		internal static SharedMappingSettings ReadXml(XmlReader reader, LinkedObjectTypesPair parent)
		{
			return reader.ReadInOuterScope(new SharedMappingSettings(parent), (r, s) => s.ReadXml(r), false);
		}
	}

	/// <summary>
	/// The sharing settings of one mapping pair.
	/// </summary>
	public class SharedMappingSettingsCollection : ConfigurationObjectsCollection<SharedMappingSettings>
	{
	}
}
