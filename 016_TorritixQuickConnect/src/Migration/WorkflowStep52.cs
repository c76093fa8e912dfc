/*
 * Holds the settings of one workflow step and round-trips them through XML. WriteXml emits a
 * workflowStep element whose attributes carry the scalar fields, with child elements for the
 * pre-execute and post-execute scripts, the source and target delta import options, the threshold
 * options and, when set, the sync settings. ReadXml reads forward through every element the reader
 * yields and fills fields according to the element name, so an absent attribute or element keeps
 * whatever value the field already has. WorkflowStepCollection52 sets WorkflowId and
 * OrderInWorkflow through their internal setters.
 */
using System;
using System.Xml;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
	internal class WorkflowStep52 : IdentifiedConfigurationObject<WorkflowStep52>
	{
		private string name = string.Empty;
		private int orderInWorkflow = 0;
		private Guid workflowId = Guid.Empty;
		private Guid sourceConnectionId = Guid.Empty;
		private Guid targetConnectionId = Guid.Empty;
		private string sourceObjectType = string.Empty;
		private string targetObjectType = string.Empty;
		private Guid linkedConnectionsPairId = Guid.Empty;
		private Guid linkedTypesPairId = Guid.Empty;
		/// <summary>
		/// This defaults to true, so XML that lacks the runBySchedule attribute produces a step
		/// that runs on the schedule.
		/// </summary>
		private bool runBySchedule = true;
		private bool runPreExecuteScript = false;
		private string preExecuteScript = string.Empty;
		private bool runPostExecuteScript = false;
		private string postExecuteScript = string.Empty;
		/// <summary>
		/// These option objects are readonly and are never replaced; ReadXml and callers change
		/// their properties in place.
		/// </summary>
		private readonly DeltaImportOptions sourceDeltaImportOptions = new DeltaImportOptions();
		private readonly DeltaImportOptions targetDeltaImportOptions = new DeltaImportOptions();
		private readonly ThresholdOptions thresholdOptions = new ThresholdOptions();
		/// <summary>
		/// This starts as null; WriteXml leaves out the syncSettings element while it is null, and
		/// ReadXml may also leave it null.
		/// </summary>
		private SyncSettings syncSettings;

		/// <summary>
		/// Each step made without an id gets a new random Guid.
		/// </summary>
		public WorkflowStep52() : this(Guid.NewGuid())
		{
		}

		public WorkflowStep52(Guid id) : base(id)
		{
		}

		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		public string DisplayName
		{
			// The displayed number is one-based: for orderInWorkflow 0 and name "Import" the
			// result is "Step 1: Import".
			get { return string.Format("Step {0}: {1}", this.orderInWorkflow + 1, this.name); }
		}

		public int OrderInWorkflow
		{
			get { return this.orderInWorkflow; }
			// The setter is internal so that the owning collection can keep this value equal to
			// the step's index.
			internal set { this.orderInWorkflow = value; }
		}

		public Guid WorkflowId
		{
			get { return this.workflowId; }
			internal set { this.workflowId = value; }
		}

		public Guid SourceConnectionId
		{
			get { return this.sourceConnectionId; }
			set { this.sourceConnectionId = value; }
		}

		public Guid TargetConnectionId
		{
			get { return this.targetConnectionId; }
			set { this.targetConnectionId = value; }
		}

		public string SourceObjectType
		{
			get { return this.sourceObjectType; }
			set { this.sourceObjectType = value; }
		}

		public string TargetObjectType
		{
			get { return this.targetObjectType; }
			set { this.targetObjectType = value; }
		}

		public Guid LinkedConnectionsPairId
		{
			get { return this.linkedConnectionsPairId; }
			set { this.linkedConnectionsPairId = value; }
		}

		public Guid LinkedObjectTypesPairId
		{
			get { return this.linkedTypesPairId; }
			set { this.linkedTypesPairId = value; }
		}

		public bool RunByScheduler
		{
			get { return this.runBySchedule; }
			set { this.runBySchedule = value; }
		}

		public bool RunPreExecuteScript
		{
			get { return this.runPreExecuteScript; }
			set { this.runPreExecuteScript = value; }
		}

		public string PreExecuteScript
		{
			get { return this.preExecuteScript; }
			set { this.preExecuteScript = value; }
		}

		public bool RunPostExecuteScript
		{
			get { return this.runPostExecuteScript; }
			set { this.runPostExecuteScript = value; }
		}

		public string PostExecuteScript
		{
			get { return this.postExecuteScript; }
			set { this.postExecuteScript = value; }
		}

		public DeltaImportOptions SourceDeltaImportOptions
		{
			get { return this.sourceDeltaImportOptions; }
		}

		public DeltaImportOptions TargetDeltaImportOptions
		{
			get { return this.targetDeltaImportOptions; }
		}

		public ThresholdOptions StepThresholdOptions
		{
			get { return this.thresholdOptions; }
		}

		public SyncSettings StepSyncSettings
		{
			get { return this.syncSettings; }
			set
			{
				// The setter rejects null settings and settings whose InnerSettings is null, but
				// ReadXml assigns the field directly and skips these checks.
				if (value == null)
					throw new ArgumentNullException("value");
				if (value.InnerSettings == null)
					throw new ArgumentException("invalid value", "value.InnerSettings");

				this.syncSettings = value;
			}
		}

		public override void ReadXml(XmlReader reader)
		{
			// The loop runs until Read returns false and handles only start elements, matching
			// them by name; elements with any other name are passed over.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case workflowStepTag:
							// The Guid constructor accepts the braced "B" form that WriteXml
							// writes, and a malformed value throws FormatException.
							if (reader.MoveToAttribute(idAttributeName))
								this.Id = new Guid(reader.ReadContentAsString());
							if (reader.MoveToAttribute(nameAttributeName))
								this.name = reader.ReadContentAsString();
							if (reader.MoveToAttribute(workflowIdAttributeName))
								this.workflowId = new Guid(reader.ReadContentAsString());
							if (reader.MoveToAttribute(orderInWorkflowAttributeName))
								this.orderInWorkflow = reader.ReadContentAsInt();
							if (reader.MoveToAttribute(sourceConnectionIdAttributeName))
								this.sourceConnectionId = new Guid(reader.ReadContentAsString());
							if (reader.MoveToAttribute(targetConnectionIdAttributeName))
								this.targetConnectionId = new Guid(reader.ReadContentAsString());
							if (reader.MoveToAttribute(sourceObjectTypeAttributeName))
								this.sourceObjectType = reader.ReadContentAsString();
							if (reader.MoveToAttribute(targetObjectTypeAttributeName))
								this.targetObjectType = reader.ReadContentAsString();
							if (reader.MoveToAttribute(linkedConnectionsPairIdAttributeName))
								this.linkedConnectionsPairId = new Guid(reader.ReadContentAsString());
							if (reader.MoveToAttribute(linkedTypesPairIdAttributeName))
								this.linkedTypesPairId = new Guid(reader.ReadContentAsString());
							if (reader.MoveToAttribute(runByScheduleAttributeName))
								this.runBySchedule = reader.ReadContentAsBoolean();
							break;
						case preScriptTag:
							if (reader.MoveToAttribute(isShouldRunAttributeName))
								this.runPreExecuteScript = reader.ReadContentAsBoolean();
							// MoveToElement moves the reader back from the attribute to the
							// element itself, which ReadString needs in order to read the
							// element's text; an empty element gives an empty script.
							reader.MoveToElement();
							this.preExecuteScript = reader.ReadString();
							break;
						case postScriptTag:
							if (reader.MoveToAttribute(isShouldRunAttributeName))
								this.runPostExecuteScript = reader.ReadContentAsBoolean();
							reader.MoveToElement();
							this.postExecuteScript = reader.ReadString();
							break;
						case sourceDeltaImportOptionsTag:
							if (reader.MoveToAttribute(useDeltaImportAttributeName))
								this.sourceDeltaImportOptions.UseDeltaImport = reader.ReadContentAsBoolean();
							if (reader.MoveToAttribute(explicitCookieAttributeName))
								this.sourceDeltaImportOptions.ExplicitImportCookie = reader.ReadContentAsString();
							if (reader.MoveToAttribute(mergeAttributeName))
								this.sourceDeltaImportOptions.MergeImportedAttributes = reader.ReadContentAsBoolean();
							break;
						case targetDeltaImportOptionsTag:
							if (reader.MoveToAttribute(useDeltaImportAttributeName))
								this.targetDeltaImportOptions.UseDeltaImport = reader.ReadContentAsBoolean();
							if (reader.MoveToAttribute(explicitCookieAttributeName))
								this.targetDeltaImportOptions.ExplicitImportCookie = reader.ReadContentAsString();
							if (reader.MoveToAttribute(mergeAttributeName))
								this.targetDeltaImportOptions.MergeImportedAttributes = reader.ReadContentAsBoolean();
							break;
						case thresholdOptionsTag:
							if (reader.MoveToAttribute(stopOnThresholdAttributeName))
								this.thresholdOptions.StopOnThreshold = reader.ReadContentAsBoolean();
							if (reader.MoveToAttribute(stopOnErrorAttributeName))
								this.thresholdOptions.StopOnError = reader.ReadContentAsBoolean();
							if (reader.MoveToAttribute(thresholdCountAttributeName))
								this.thresholdOptions.ThresholdCount = reader.ReadContentAsInt();
							if (reader.MoveToAttribute(thresholdTypeAttributeName))
							{
								string thresholdTypeString = reader.ReadContentAsString();
								// Enum.Parse is case-sensitive here and reads back the name that
								// Type.ToString wrote; an unknown name throws ArgumentException.
								this.thresholdOptions.Type = (ThresholdType)Enum.Parse(typeof(ThresholdType),
								                                                       thresholdTypeString);
							}
							if (reader.MoveToAttribute(errorCountAttributeName))
								this.thresholdOptions.ErrorCount = reader.ReadContentAsInt();
							break;
						case syncSettingsTag:
							// An empty syncSettings element leaves the field unchanged.
							if (!reader.IsEmptyElement)
							{
								// IsStartElement first skips whitespace and other non-content
								// nodes, so the settings are read from the first child element
								// even when the XML is indented.
								if (reader.Read() && reader.IsStartElement())
								{
									this.syncSettings = XmlTools.CreateFromReader<SyncSettings>(reader);
								}
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Every attribute is always written, even when it holds its default value. Guids use the
		/// braced "B" form, and XmlConvert gives culture-invariant numbers and "true" or "false",
		/// which matches what the ReadContentAs calls in ReadXml expect.
		/// </summary>
		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(workflowStepTag);
			// XmlWriter only accepts attributes before the element has any content, so all step
			// attributes have to be written before the first child element.
			writer.WriteAttributeString(idAttributeName, this.Id.ToString("B"));
			writer.WriteAttributeString(nameAttributeName, this.name);
			writer.WriteAttributeString(workflowIdAttributeName, this.workflowId.ToString("B"));
			writer.WriteAttributeString(orderInWorkflowAttributeName, XmlConvert.ToString(this.orderInWorkflow));
			writer.WriteAttributeString(sourceConnectionIdAttributeName, this.sourceConnectionId.ToString("B"));
			writer.WriteAttributeString(targetConnectionIdAttributeName, this.targetConnectionId.ToString("B"));
			writer.WriteAttributeString(sourceObjectTypeAttributeName, this.sourceObjectType);
			writer.WriteAttributeString(targetObjectTypeAttributeName, this.targetObjectType);
			writer.WriteAttributeString(linkedConnectionsPairIdAttributeName, this.linkedConnectionsPairId.ToString("B"));
			writer.WriteAttributeString(linkedTypesPairIdAttributeName, this.linkedTypesPairId.ToString("B"));
			writer.WriteAttributeString(runByScheduleAttributeName, XmlConvert.ToString(this.runBySchedule));

			// save pre execute script
			writer.WriteStartElement(preScriptTag);
			writer.WriteAttributeString(isShouldRunAttributeName, XmlConvert.ToString(this.runPreExecuteScript));
			writer.WriteString(this.preExecuteScript);
			writer.WriteEndElement();

			// save post execute script
			writer.WriteStartElement(postScriptTag);
			writer.WriteAttributeString(isShouldRunAttributeName, XmlConvert.ToString(this.runPostExecuteScript));
			writer.WriteString(this.postExecuteScript);
			writer.WriteEndElement();

			// save source delta import options
			writer.WriteStartElement(sourceDeltaImportOptionsTag);
			writer.WriteAttributeString(useDeltaImportAttributeName,
			                            XmlConvert.ToString(this.sourceDeltaImportOptions.UseDeltaImport));
			writer.WriteAttributeString(explicitCookieAttributeName,
			                            this.sourceDeltaImportOptions.ExplicitImportCookie);
			writer.WriteAttributeString(mergeAttributeName,
			                            XmlConvert.ToString(this.sourceDeltaImportOptions.MergeImportedAttributes));
			writer.WriteEndElement();

			// save target delta import options
			writer.WriteStartElement(targetDeltaImportOptionsTag);
			writer.WriteAttributeString(useDeltaImportAttributeName,
			                            XmlConvert.ToString(this.targetDeltaImportOptions.UseDeltaImport));
			writer.WriteAttributeString(explicitCookieAttributeName,
			                            this.targetDeltaImportOptions.ExplicitImportCookie);
			writer.WriteAttributeString(mergeAttributeName,
			                            XmlConvert.ToString(this.targetDeltaImportOptions.MergeImportedAttributes));
			writer.WriteEndElement();

			// save threshold options
			writer.WriteStartElement(thresholdOptionsTag);
			writer.WriteAttributeString(stopOnThresholdAttributeName,
			                            XmlConvert.ToString(this.thresholdOptions.StopOnThreshold));
			writer.WriteAttributeString(stopOnErrorAttributeName,
			                            XmlConvert.ToString(this.thresholdOptions.StopOnError));
			writer.WriteAttributeString(thresholdCountAttributeName,
			                            XmlConvert.ToString(this.thresholdOptions.ThresholdCount));
			// The enum name is written rather than its number, which is the form Enum.Parse in
			// ReadXml reads back.
			writer.WriteAttributeString(thresholdTypeAttributeName, this.thresholdOptions.Type.ToString());
			writer.WriteAttributeString(errorCountAttributeName,
			                            XmlConvert.ToString(this.thresholdOptions.ErrorCount));
			writer.WriteEndElement();

			// save sync settings
			if (this.syncSettings != null)
			{
				// The wrapper element lets ReadXml find the settings by name and pass its first
				// child element to XmlTools.CreateFromReader.
				writer.WriteStartElement(syncSettingsTag);
				this.syncSettings.WriteXml(writer);
				writer.WriteEndElement();
			}

			// This closes workflowStep, so all the option elements are nested inside the step
			// element.
			writer.WriteEndElement();
		}

		/// <summary>
		/// These names are shared by ReadXml and WriteXml, and renaming one changes the stored
		/// format: XML already saved under the old name would no longer be read into that field.
		/// </summary>
		private const string workflowStepTag = "workflowStep";
		private const string preScriptTag = "preScript";
		private const string postScriptTag = "postScript";
		private const string sourceDeltaImportOptionsTag = "sourceDeltaImportOptions";
		private const string targetDeltaImportOptionsTag = "targetDeltaImportOptions";
		private const string thresholdOptionsTag = "thresholdOptions";
		private const string syncSettingsTag = "syncSettings";
		private const string idAttributeName = "id";
		private const string nameAttributeName = "name";
		private const string workflowIdAttributeName = "workflowId";
		private const string orderInWorkflowAttributeName = "orderInWorkflow";
		private const string sourceConnectionIdAttributeName = "sourceConnectionId";
		private const string targetConnectionIdAttributeName = "targetConnectionId";
		private const string sourceObjectTypeAttributeName = "sourceObjectType";
		private const string targetObjectTypeAttributeName = "targetObjectType";
		private const string linkedConnectionsPairIdAttributeName = "linkedConnectionsPairId";
		private const string linkedTypesPairIdAttributeName = "linkedTypesPairId";
		private const string runByScheduleAttributeName = "runBySchedule";
		private const string isShouldRunAttributeName = "isShouldRun";
		private const string useDeltaImportAttributeName = "useDeltaImport";
		private const string explicitCookieAttributeName = "explicitCookie";
		private const string mergeAttributeName = "merge";
		private const string stopOnThresholdAttributeName = "stopOnThreshold";
		private const string stopOnErrorAttributeName = "stopOnError";
		private const string thresholdCountAttributeName = "thresholdCount";
		private const string thresholdTypeAttributeName = "thresholdType";
		private const string errorCountAttributeName = "errorCount";
	}
}
