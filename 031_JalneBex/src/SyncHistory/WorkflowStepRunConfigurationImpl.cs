/*
 * Carries the configuration a workflow step run needs: the step, the linked connections pair, and
 * for each side the connection, connector config, used attributes and attributes for import. It
 * reads and writes these as XML through IXmlSerializable. Per-connection lookups go through
 * IsSourceSide, which compares a Guid with the step's source and target connection ids, so
 * StepConfig must be set before any of them is called. WriteXml wraps each non-null part in its
 * own named element inside a workflowStepRunConfig element. ReadXml walks the elements and
 * dispatches on the tag name, so a part that was null when written stays null after reading into a
 * new instance.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.Common.Schema;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel;

namespace JalneBex.SyncHistory
{
	public class WorkflowStepRunConfigurationImpl : IWorkflowStepRunConfiguration, IXmlSerializable
	{
		private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		#region Xml Tags

		/// <summary>
		/// ReadXml and WriteXml share these names; renaming one means XML written under the old
		/// name is only logged as unknown when read.
		/// </summary>
		private const string workflowStepRunConfigTag = "workflowStepRunConfig";
		private const string stepConfigTag = "stepConfig";
		private const string connectionsPairTag = "connectionsPair";
		private const string sourceConnectionTag = "sourceConnection";
		private const string targetConnectionTag = "targetConnection";
		private const string sourceConnectorConfigTag = "sourceConnectorConfig";
		private const string targetConnectorConfigTag = "targetConnectorConfig";
		private const string sourceUsedAttrsTag = "sourceUsedAttrs";
		private const string targetUsedAttrsTag = "targetUsedAttrs";
		private const string sourceAttrsForImportTag = "sourceAttrsForImport";
		private const string targetAttrsForImportTag = "targetAttrsForImport";

		#endregion

		#region Fields

		private WorkflowStep stepConfig;
		private LinkedConnectionsPair linkedConnectionsPair;
		private Connection sourceConnection;
		private Connection targetConnection;
		private ConnectorInfo sourceConnectorConfig;
		private ConnectorInfo targetConnectorConfig;
		private AttributeSchemaCollection sourceUsedAttributes;
		private AttributeSchemaCollection targetUsedAttributes;
		private QcAttributeNameCollection sourceAttributesForImport;
		private QcAttributeNameCollection targetAttributesForImport;
		#endregion


		#region Constructors

		public WorkflowStepRunConfigurationImpl() { }

		/// <summary>
		/// Assigns each of the ten stored properties from the given configuration;
		/// LinkedTypesPairConfiguration is not copied because it is computed on each read.
		/// </summary>
		public WorkflowStepRunConfigurationImpl(IWorkflowStepRunConfiguration from)
		{
			StepConfig = from.StepConfig;
			ConnectionsPairConfiguration = from.ConnectionsPairConfiguration;
			SourceConnection = from.SourceConnection;
			TargetConnection = from.TargetConnection;
			SourceConnectorConfig = from.SourceConnectorConfig;
			TargetConnectorConfig = from.TargetConnectorConfig;
			SourceUsedAttributes = from.SourceUsedAttributes;
			TargetUsedAttributes = from.TargetUsedAttributes;
			SourceAttributesForImport = from.SourceAttributesForImport;
			TargetAttributesForImport = from.TargetAttributesForImport;
		}
		#endregion

		#region Properties

		public WorkflowStep StepConfig
		{
			get { return stepConfig; }
			set { stepConfig = value; }
		}

		public LinkedConnectionsPair ConnectionsPairConfiguration
		{
			get { return linkedConnectionsPair; }
			set { linkedConnectionsPair = value; }
		}

		public Connection SourceConnection
		{
			get { return sourceConnection; }
			set { sourceConnection = value; }
		}

		public Connection TargetConnection
		{
			get { return targetConnection; }
			set { targetConnection = value; }
		}

		public ConnectorInfo SourceConnectorConfig
		{
			get { return sourceConnectorConfig; }
			set { sourceConnectorConfig = value; }
		}

		public ConnectorInfo TargetConnectorConfig
		{
			get { return targetConnectorConfig; }
			set { targetConnectorConfig = value; }
		}

		public AttributeSchemaCollection SourceUsedAttributes
		{
			get { return sourceUsedAttributes; }
			set { sourceUsedAttributes = value; }
		}

		public AttributeSchemaCollection TargetUsedAttributes
		{
			get { return targetUsedAttributes; }
			set { targetUsedAttributes = value; }
		}

		public QcAttributeNameCollection SourceAttributesForImport
		{
			get { return sourceAttributesForImport; }
			set { sourceAttributesForImport = value; }
		}

		public QcAttributeNameCollection TargetAttributesForImport
		{
			get { return targetAttributesForImport; }
			set { targetAttributesForImport = value; }
		}

		/// <summary>
		/// Looks up the pair's LinkedObjectTypePairs by the step's LinkedObjectTypesPairId, so both
		/// StepConfig and ConnectionsPairConfiguration must be set first.
		/// </summary>
		public LinkedObjectTypesPair LinkedTypesPairConfiguration
		{
			get
			{
				return ConnectionsPairConfiguration.LinkedObjectTypePairs[StepConfig.LinkedObjectTypesPairId];
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Each of these four lookups picks the source or target value through IsSourceSide, so an
		/// id belonging to neither side ends in the ArgumentException thrown there.
		/// </summary>
		public Connection Connection(Guid connectionId)
		{
			return IsSourceSide(connectionId) ? SourceConnection : TargetConnection;
		}

		public ConnectorInfo ConnectorConfig(Guid connectionId)
		{
			return IsSourceSide(connectionId) ? SourceConnectorConfig : TargetConnectorConfig;
		}

		public AttributeSchemaCollection UsedAttributes(Guid connectionId)
		{
			return IsSourceSide(connectionId) ? SourceUsedAttributes : TargetUsedAttributes;
		}

		public QcAttributeNameCollection AttributesForImport(Guid connectionId)
		{
			return IsSourceSide(connectionId) ? SourceAttributesForImport : TargetAttributesForImport;
		}
		#endregion

		#region IXmlSerializable methods

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			// Reserved and should return null.
			return (null);
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Reads to the end of the input and skips every non-element node. The outer
			// workflowStepRunConfig element only needs to be stepped past, so its children are
			// handled one by one. An element that no case handles is only logged, and its child
			// elements then reach the switch in turn.
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element) continue;

				switch (reader.Name)
				{
					case workflowStepRunConfigTag:
						//just skip node
						break;
					case stepConfigTag:
						// The negated test equals the one in the connectionsPair case: the element
						// is not empty, Read succeeds, and the reader then sits on a child start
						// element. Read runs only for a non-empty element. In any other case the
						// property keeps its current value.
						if (!(reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement()))
						{
							StepConfig = XmlTools.CreateFromReader<WorkflowStep>(reader);
						}
						break;
					case connectionsPairTag:
						// After Read the reader is on the child start element, which is the
						// element WriteXml produced with the part's own WriteXml inside the
						// wrapper.
						if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
						{
							ConnectionsPairConfiguration = XmlTools.CreateFromReader<LinkedConnectionsPair>(reader);
						}
						break;
					case sourceConnectionTag:
						if (!(reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement()))
						{
							SourceConnection = XmlTools.CreateFromReader<Connection>(reader);
						}
						break;
					case targetConnectionTag:
						if (!(reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement()))
						{
							TargetConnection = XmlTools.CreateFromReader<Connection>(reader);
						}
						break;
					case sourceConnectorConfigTag:
						if (!(reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement()))
						{
							SourceConnectorConfig = XmlTools.CreateFromReader<ConnectorInfo>(reader);
						}
						break;
					case targetConnectorConfigTag:
						if (!(reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement()))
						{
							TargetConnectorConfig = XmlTools.CreateFromReader<ConnectorInfo>(reader);
						}
						break;
					case sourceUsedAttrsTag:
						if (!(reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement()))
						{
							SourceUsedAttributes = XmlTools.CreateFromReader<AttributeSchemaCollection>(reader);
						}
						break;
					case targetUsedAttrsTag:
						if (!(reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement()))
						{
							TargetUsedAttributes = XmlTools.CreateFromReader<AttributeSchemaCollection>(reader);
						}
						break;
					case sourceAttrsForImportTag:
						if (!(reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement()))
						{
							// Attribute-name collections are read into a fresh collection through
							// QcAttributeNameCollectionSerializer, matching the serializer call
							// WriteXml uses for them.
							SourceAttributesForImport = XmlTools.ReadInOuterScope(
								reader, new QcAttributeNameCollection(), (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r)
							);
						}
						break;
					case targetAttrsForImportTag:
						if (!(reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement()))
						{
							TargetAttributesForImport = XmlTools.ReadInOuterScope(
								reader, new QcAttributeNameCollection(), (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r)
							);
						}
						break;
					default:
						// Unknown elements do not stop reading; only a warning with the tag name
						// is logged.
						log.Warn("XmlNode '{0}' is unknown!", reader.Name);
						break;
				}//switch
			}//while
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			// Parts are written in a fixed order, each inside a wrapper element named by its tag,
			// and ReadXml steps one node into each wrapper to reach the part.
			writer.WriteStartElement(workflowStepRunConfigTag);

			// A null part is left out entirely rather than written as an empty element, so no
			// wrapper appears for it.
			if (StepConfig != null)
			{
				writer.WriteStartElement(stepConfigTag);
				StepConfig.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (ConnectionsPairConfiguration != null)
			{
				writer.WriteStartElement(connectionsPairTag);
				ConnectionsPairConfiguration.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (SourceConnection != null)
			{
				writer.WriteStartElement(sourceConnectionTag);
				SourceConnection.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (TargetConnection != null)
			{
				writer.WriteStartElement(targetConnectionTag);
				TargetConnection.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (SourceConnectorConfig != null)
			{
				writer.WriteStartElement(sourceConnectorConfigTag);
				SourceConnectorConfig.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (TargetConnectorConfig != null)
			{
				writer.WriteStartElement(targetConnectorConfigTag);
				TargetConnectorConfig.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (SourceUsedAttributes != null)
			{
				writer.WriteStartElement(sourceUsedAttrsTag);
				SourceUsedAttributes.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (TargetUsedAttributes != null)
			{
				writer.WriteStartElement(targetUsedAttrsTag);
				TargetUsedAttributes.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (SourceAttributesForImport != null)
			{
				writer.WriteStartElement(sourceAttrsForImportTag);
				// These collections go through QcAttributeNameCollectionSerializer rather than a
				// WriteXml method of their own; ReadXml reads them back with the same serializer.
				QcAttributeNameCollectionSerializer.WriteXml(SourceAttributesForImport, writer);
				writer.WriteEndElement();
			}
			if (TargetAttributesForImport != null)
			{
				writer.WriteStartElement(targetAttrsForImportTag);
				QcAttributeNameCollectionSerializer.WriteXml(TargetAttributesForImport, writer);
				writer.WriteEndElement();
			}
			// Closes the workflowStepRunConfig element opened at the start.
			writer.WriteEndElement();
		}
		#endregion

		#region Private methods

		private bool IsSourceSide(Guid connectionId)
		{
			// Source is tested first, so if the step's source and target ids are equal every
			// lookup returns the source side. With source id S and target id T, Connection(T)
			// returns TargetConnection, and any other id throws.
			if (StepConfig.SourceConnectionId == connectionId) return true;
			if (StepConfig.TargetConnectionId == connectionId) return false;
			throw new ArgumentException("connectionId");
		}
		#endregion
	}


}
