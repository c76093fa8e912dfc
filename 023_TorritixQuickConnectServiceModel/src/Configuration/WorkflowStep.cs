using System;
using System.Xml;
using NLog;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// One step of a workflow. Its id comes from the base class, and it saves and loads itself as a
    /// workflowStep XML element.
    /// </summary>
    public class WorkflowStep : IdentifiedConfigurationObject<WorkflowStep>
    {
        /// <summary>
        /// Each new step gets a fresh id. ReadXml replaces it when the XML supplies one.
        /// </summary>
        public WorkflowStep() : this(Guid.NewGuid()) {}
        
        #region Xml tags and attribute names
        
        private const string workflowStepTag = "workflowStep";
        
        private const string extensionHandlersTag = "extensionHandlers";
        private const string extensionHandlerTag = "workflowStepExtensionHandler";
        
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
        
        #endregion
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private string name = String.Empty;

        private int orderInWorkflow = 0;
        private Guid workflowId = Guid.Empty;
        
        private Guid sourceConnectionId = Guid.Empty;
        private Guid targetConnectionId = Guid.Empty;

        private string sourceObjectType = String.Empty;
        private string targetObjectType = String.Empty;

        private Guid linkedConnectionsPairId = Guid.Empty;
        private Guid linkedTypesPairId = Guid.Empty;
        
        /// <summary>
        /// Defaults to true, so XML that lacks the runBySchedule attribute loads as scheduled.
        /// </summary>
        private bool runBySchedule = true;
        private readonly WorkflowStepExtensionHandlers extensionHandlers = new WorkflowStepExtensionHandlers();

        private readonly DeltaImportOptions sourceDeltaImportOptions = new DeltaImportOptions();
        private readonly DeltaImportOptions targetDeltaImportOptions = new DeltaImportOptions();
        private readonly ThresholdOptions thresholdOptions = new ThresholdOptions();

        /// <summary>
        /// Stays null until it is set or read from XML. The setter rejects null, so once assigned
        /// it cannot be cleared through the property, and WriteXml omits the element while it is
        /// null.
        /// </summary>
        private SyncSettings syncSettings = null;
        
        #region Constructors
        
        public WorkflowStep(Guid id)
            : base(id)
        { }
        
        #endregion
        
        #region Public properties
        
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        public string DisplayName
        {
            // orderInWorkflow is zero-based but shown one-based, so order 0 with name "Import"
            // gives "Step 1: Import".
            get { return String.Format("Step {0}: {1}", orderInWorkflow + 1, name); }
        }

        public int OrderInWorkflow
        {
            get { return orderInWorkflow; }
            // Only code in this assembly can change the step's position, keeping ordering under
            // the control of whatever owns the workflow.
            internal set { orderInWorkflow = value; }
        }
        
        public Guid WorkflowId
        {
            get { return workflowId; }
            // Only code in this assembly can assign the step to a workflow.
            internal set { workflowId = value; }
        }
        
        public Guid SourceConnectionId
        {
            get { return sourceConnectionId; }
            set { sourceConnectionId = value; }
        }

        public Guid TargetConnectionId
        {
            get { return targetConnectionId; }
            set { targetConnectionId = value; }
        }
        
        public string SourceObjectType
        {
            get { return sourceObjectType; }
            set { sourceObjectType = value; }
        }

        public string TargetObjectType
        {
            get { return targetObjectType; }
            set { targetObjectType = value; }
        }
        
        public Guid LinkedConnectionsPairId
        {
            get { return linkedConnectionsPairId; }
            set { linkedConnectionsPairId = value; }
        }
        
        public Guid LinkedObjectTypesPairId
        {
            get { return linkedTypesPairId; }
            set { linkedTypesPairId = value; }
        }
        
        public bool RunByScheduler
        {
            get { return runBySchedule; }
            set { runBySchedule = value; }
        }
        
        /// <summary>
        /// The extensions run before, after or beside the step.
        /// </summary>
        public WorkflowStepExtensionHandlers ExtensionHandlers
        {
            get { return extensionHandlers; }
        }

        public DeltaImportOptions SourceDeltaImportOptions
        {
            get { return sourceDeltaImportOptions; }
        }
        
        public DeltaImportOptions TargetDeltaImportOptions
        {
            get { return targetDeltaImportOptions; }
        }
        
        public ThresholdOptions StepThresholdOptions
        {
            get { return thresholdOptions; }
        }

        /// <summary>
        /// Requires a non-null value whose InnerSettings is also non-null; otherwise it throws and
        /// leaves the current settings unchanged.
        /// </summary>
        public SyncSettings StepSyncSettings
        {
            get { return syncSettings; }
            set
            {
                if ( value == null )
                {
                    throw new ArgumentNullException("value");
                }
                if ( value.InnerSettings == null )
                {
                    throw new ArgumentException("invalid value", "value.InnerSettings");
                }
                syncSettings = value;
            }
        }
        #endregion
        
        #region IXmlSerializable
        
        /// <summary>
        /// Restores the step from XML written by WriteXml: step attributes, the pre and post
        /// extension handlers, source and target delta-import options, threshold options and optional sync
        /// settings.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Reads to the end of the whole reader, not just to the end of the workflowStep
            // element, and matches elements by name at any depth. Attributes absent from the XML
            // leave the current field values, including constructor defaults, untouched.
            while(reader.Read())
            {
                if ( reader.NodeType == XmlNodeType.Element )
                {
                    switch ( reader.Name )
                    {
                        case workflowStepTag :
                            if ( reader.MoveToAttribute(idAttributeName) )
                            {
                                // Replaces the id assigned by the constructor. new Guid throws
                                // FormatException for malformed text and accepts the braced "B"
                                // form that WriteXml produces.
                                Id = new Guid(reader.ReadContentAsString());
                            }
                            if ( reader.MoveToAttribute(nameAttributeName) )
                            {
                                name = reader.ReadContentAsString();
                            }
                            if ( reader.MoveToAttribute(workflowIdAttributeName) )
                            {
                                workflowId = new Guid(reader.ReadContentAsString());
                            }
                            if ( reader.MoveToAttribute(orderInWorkflowAttributeName) )
                            {
                                // Throws if the attribute is not a valid xs:int.
                                orderInWorkflow = reader.ReadContentAsInt();
                            }
                            if ( reader.MoveToAttribute(sourceConnectionIdAttributeName) )
                            {
                                sourceConnectionId = new Guid(reader.ReadContentAsString());
                            }
                            if ( reader.MoveToAttribute(targetConnectionIdAttributeName) )
                            {
                                targetConnectionId = new Guid(reader.ReadContentAsString());
                            }
                            if ( reader.MoveToAttribute(sourceObjectTypeAttributeName) )
                            {
                                sourceObjectType = reader.ReadContentAsString();
                            }
                            if ( reader.MoveToAttribute(targetObjectTypeAttributeName) )
                            {
                                targetObjectType = reader.ReadContentAsString();
                            }
                            if ( reader.MoveToAttribute(linkedConnectionsPairIdAttributeName) )
                            {
                                linkedConnectionsPairId = new Guid(reader.ReadContentAsString());
                            }
                            if ( reader.MoveToAttribute(linkedTypesPairIdAttributeName) )
                            {
                                linkedTypesPairId = new Guid(reader.ReadContentAsString());
                            }
                            if ( reader.MoveToAttribute(runByScheduleAttributeName) )
                            {
                                // Accepts the xs:boolean forms "true", "false", "1" and "0" and
                                // throws on anything else.
                                runBySchedule = reader.ReadContentAsBoolean();
                            }
                            break;
                        case extensionHandlerTag :
                            extensionHandlers.Add(reader.CreateFromReader<WorkflowStepExtensionHandler>(false));
                            break;
                        case sourceDeltaImportOptionsTag :
                            if ( reader.MoveToAttribute(useDeltaImportAttributeName) )
                            {
                                sourceDeltaImportOptions.UseDeltaImport = reader.ReadContentAsBoolean();
                            }
                            if ( reader.MoveToAttribute(explicitCookieAttributeName) )
                            {
                                sourceDeltaImportOptions.ExplicitImportCookie = reader.ReadContentAsString();
                            }
                            if ( reader.MoveToAttribute(mergeAttributeName) )
                            {
                                sourceDeltaImportOptions.MergeImportedAttributes = reader.ReadContentAsBoolean();
                            }
                            break;
                        case targetDeltaImportOptionsTag :
                            if ( reader.MoveToAttribute(useDeltaImportAttributeName) )
                            {
                                targetDeltaImportOptions.UseDeltaImport = reader.ReadContentAsBoolean();
                            }
                            if ( reader.MoveToAttribute(explicitCookieAttributeName) )
                            {
                                targetDeltaImportOptions.ExplicitImportCookie = reader.ReadContentAsString();
                            }
                            if ( reader.MoveToAttribute(mergeAttributeName) )
                            {
                                targetDeltaImportOptions.MergeImportedAttributes = reader.ReadContentAsBoolean();
                            }
                            break;
                        case thresholdOptionsTag :
                            if ( reader.MoveToAttribute(stopOnThresholdAttributeName) )  
                            {
                                thresholdOptions.StopOnThreshold = reader.ReadContentAsBoolean();
                            }
                            if ( reader.MoveToAttribute(stopOnErrorAttributeName) )
                            {
                                thresholdOptions.StopOnError = reader.ReadContentAsBoolean();
                            }
                            if ( reader.MoveToAttribute(thresholdCountAttributeName) )
                            {
                                thresholdOptions.ThresholdCount = reader.ReadContentAsInt();
                            }
                            if ( reader.MoveToAttribute(thresholdTypeAttributeName) )
                            {
                                var type = reader.ReadContentAsString();
                                // Enum.Parse is case-sensitive and throws ArgumentException for a
                                // name that is not a ThresholdType member. It also accepts numeric
                                // text, which is what ToString produces in WriteXml for a value
                                // with no defined name.
                                thresholdOptions.Type = (ThresholdType)Enum.Parse(typeof(ThresholdType), type);
                            }
                            if ( reader.MoveToAttribute(errorCountAttributeName) )
                            {
                                thresholdOptions.ErrorCount = reader.ReadContentAsInt();
                            }
                            break;
                        case syncSettingsTag:
                            // Skips an empty syncSettings element. Otherwise it advances past the
                            // wrapper, and IsStartElement moves over whitespace to the first
                            // child, which must be a start element before it is handed on.
                            if ( !reader.IsEmptyElement &&
                                 reader.Read() &&
                                 reader.IsStartElement())
                            {
                                // Assigns the field directly, so the null and InnerSettings checks
                                // in the StepSyncSettings setter do not run here.
                                syncSettings = XmlTools.CreateFromReader<SyncSettings>(reader);
                            }
                            break;
                        default :
                            // Unknown elements are logged and skipped rather than rejected, so
                            // extra elements do not stop the load.
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the step as one workflowStep element. All attributes are always written, and only
        /// syncSettings is optional.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(workflowStepTag);
            
            // "B" writes the GUID in braces, for example {00000000-0000-0000-0000-000000000000}, a
            // form that ReadXml's new Guid parses back.
            writer.WriteAttributeString(idAttributeName, Id.ToString("B"));
            writer.WriteAttributeString(nameAttributeName, name);
            writer.WriteAttributeString(workflowIdAttributeName, workflowId.ToString("B"));
            // XmlConvert writes culture-invariant text that ReadContentAsInt and
            // ReadContentAsBoolean can read back.
            writer.WriteAttributeString(orderInWorkflowAttributeName, XmlConvert.ToString(orderInWorkflow));
            writer.WriteAttributeString(sourceConnectionIdAttributeName, sourceConnectionId.ToString("B"));
            writer.WriteAttributeString(targetConnectionIdAttributeName, targetConnectionId.ToString("B"));
            writer.WriteAttributeString(sourceObjectTypeAttributeName, sourceObjectType);
            writer.WriteAttributeString(targetObjectTypeAttributeName, targetObjectType);
            writer.WriteAttributeString(linkedConnectionsPairIdAttributeName, linkedConnectionsPairId.ToString("B"));
            writer.WriteAttributeString(linkedTypesPairIdAttributeName, linkedTypesPairId.ToString("B"));
            writer.WriteAttributeString(runByScheduleAttributeName, XmlConvert.ToString(runBySchedule));

            // The handlers and options elements are children of workflowStep, so they must be
            // written before the closing WriteEndElement below.
            writer.WriteStartElement(extensionHandlersTag);
            foreach (WorkflowStepExtensionHandler handler in extensionHandlers)
            {
                handler.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteStartElement(sourceDeltaImportOptionsTag);
            writer.WriteAttributeString(useDeltaImportAttributeName, XmlConvert.ToString(sourceDeltaImportOptions.UseDeltaImport));
            writer.WriteAttributeString(explicitCookieAttributeName, sourceDeltaImportOptions.ExplicitImportCookie);
            writer.WriteAttributeString(mergeAttributeName, XmlConvert.ToString(sourceDeltaImportOptions.MergeImportedAttributes));
            writer.WriteEndElement();

            writer.WriteStartElement(targetDeltaImportOptionsTag);
            writer.WriteAttributeString(useDeltaImportAttributeName, XmlConvert.ToString(targetDeltaImportOptions.UseDeltaImport));
            writer.WriteAttributeString(explicitCookieAttributeName, targetDeltaImportOptions.ExplicitImportCookie);
            writer.WriteAttributeString(mergeAttributeName, XmlConvert.ToString(targetDeltaImportOptions.MergeImportedAttributes));
            writer.WriteEndElement();

            writer.WriteStartElement(thresholdOptionsTag);
            writer.WriteAttributeString(stopOnThresholdAttributeName, XmlConvert.ToString(thresholdOptions.StopOnThreshold));
            writer.WriteAttributeString(stopOnErrorAttributeName, XmlConvert.ToString(thresholdOptions.StopOnError));
            writer.WriteAttributeString(thresholdCountAttributeName, XmlConvert.ToString(thresholdOptions.ThresholdCount));
            // Written as the enum member name so that Enum.Parse in ReadXml can restore it.
            writer.WriteAttributeString(thresholdTypeAttributeName, thresholdOptions.Type.ToString());
            writer.WriteAttributeString(errorCountAttributeName, XmlConvert.ToString(thresholdOptions.ErrorCount));
            writer.WriteEndElement();

            // When there are no sync settings, no syncSettings element is written, and ReadXml
            // then leaves the field as it was.
            if ( syncSettings != null )
            {
                writer.WriteStartElement(syncSettingsTag);
                syncSettings.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Closes the workflowStep element opened at the start of this method.
            writer.WriteEndElement();
        }
        #endregion
    }
}
