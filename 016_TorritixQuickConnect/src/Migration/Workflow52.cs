/*
 * Holds a workflow of steps and its e-mail notification settings, and converts them to and from
 * XML. WriteXml emits a workflow element with id and name attributes and a steps wrapper
 * containing each step's XML. It adds a notificationCfg element only when a mail config id or
 * event configs exist. ReadXml scans every following element and dispatches on the workflow, steps
 * and notificationCfg names.
 */
using System;


using System.Xml;

using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    internal class Workflow52 : IdentifiedConfigurationObject<Workflow52>
    {
        private const string workflowTag = "workflow";
        private const string stepsTag = "steps";

        private const string idAttributeName = "id";
        private const string nameAttributeName = "name";
        
        private const string notificationCfgTag = "notificationCfg";
        private const string mailConfigIdAttributeName = "mailConfigId";

        /// <summary>
        /// A workflow whose XML has no name attribute keeps "Default".
        /// </summary>
        private string name = "Default";

        /// <summary>
        /// Created in the constructor rather than inline, because the collection receives this
        /// workflow as its owner and a field initializer cannot reference this.
        /// </summary>
        private readonly WorkflowStepCollection52 steps;
        private readonly EmailWorkflowNotificationConfig emailWorkflowNotificationConfig = new EmailWorkflowNotificationConfig();

        /// <summary>
        /// A parameterless workflow gets a fresh Guid, which ReadXml replaces when the workflow
        /// element carries an id.
        /// </summary>
        public Workflow52() : this(Guid.NewGuid())
        {
        }

        public Workflow52(Guid id)
            : base(id)
        {
            this.steps = new WorkflowStepCollection52(this);
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public WorkflowStepCollection52 Steps
        {
            get
            {
                return this.steps;
            }
        }

        public EmailWorkflowNotificationConfig EmailWorkflowNotificationConfig
        {
            get
            {
                return this.emailWorkflowNotificationConfig;
            }
        }

        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case workflowTag: /* Workflow */
                            if (reader.MoveToAttribute(idAttributeName))
                            {
                                this.Id = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(nameAttributeName))
                            {
                                this.name = reader.ReadContentAsString();
                            }
                            break;
                        case stepsTag: /* Steps tag */
                            // An empty steps element is skipped. Otherwise each child element is
                            // parsed as a step until the first non-start node, so each parse must
                            // move the reader past its element.
                            if (!reader.IsEmptyElement)
                            {
                                if (reader.Read())
                                {
                                    while (reader.IsStartElement())
                                    {
                                        this.steps.Add(XmlTools.CreateFromReader<WorkflowStep52>(reader));
                                    }
                                }
                            }
                            break;
                        case notificationCfgTag: /* Notification Config tag */
                            // A missing mailConfigId leaves the current id unchanged, and
                            // malformed text makes the Guid constructor throw FormatException.
                            if (reader.MoveToAttribute(mailConfigIdAttributeName))
                            {
                                this.emailWorkflowNotificationConfig.EMailConfigId = new Guid(reader.ReadContentAsString());
                            }
                            // MoveToAttribute left the reader on an attribute, where
                            // IsEmptyElement is always false. Moving back to the element makes the
                            // empty check below reflect the element itself.
                            reader.MoveToElement();
                            
                            if (!reader.IsEmptyElement)
                            {
                                if (reader.Read())
                                {
                                    while (reader.IsStartElement())
                                    {
                                        this.emailWorkflowNotificationConfig.EmailNotifConfigs.Add(XmlTools.CreateFromReader<EmailNotificationEventConfig>(reader));
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }


        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(workflowTag);

            // The id is written in braced form, which the Guid constructor in ReadXml accepts.
            writer.WriteAttributeString(idAttributeName, this.Id.ToString("B"));
            writer.WriteAttributeString(nameAttributeName, this.name);

            // The steps wrapper is written even when empty, and ReadXml skips it through its
            // empty-element check.
            writer.WriteStartElement(stepsTag);
            foreach (var step in this.steps)
            {
                step.WriteXml(writer);
            }
            writer.WriteEndElement();

            // We need to save the non-empty Notification Objects only
            if (this.emailWorkflowNotificationConfig.EmailNotifConfigs.Count > 0 || 
                this.emailWorkflowNotificationConfig.EMailConfigId != Guid.Empty)
            {
                writer.WriteStartElement(notificationCfgTag);
                writer.WriteAttributeString(mailConfigIdAttributeName, this.emailWorkflowNotificationConfig.EMailConfigId.ToString("B"));
                foreach (var nofifConfig in this.emailWorkflowNotificationConfig.EmailNotifConfigs)
                {
                    nofifConfig.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

    }
}
