using System;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Represents the set of sequentially invoked step (calls) of connectors (communication with remote system) and their attribute generation rules.
	/// </summary>
	public class Workflow : IdentifiedConfigurationObject<Workflow>
	{
		#region [ Members ]

		#region [ Constants ]
		private const string workflowTag         = "workflow";
		private const string stepsTag            = "steps";

		private const string idAttributeName     = "id";
		private const string nameAttributeName   = "name";
		private const string notificationCfgTag  = "notificationCfg";
		private const string mailConfigIdAttributeName = "mailConfigId";
		#endregion

		private static readonly Logger       log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Kept when the XML being read has no name attribute.
		/// </summary>
		private string                   name = "Default";
		private readonly WorkflowStepCollection steps;
		private readonly EmailWorkflowNotificationConfig emailWorkflowNotificationConfig = new EmailWorkflowNotificationConfig();
		#endregion

		#region [ Constructors ]
		/// <summary>
		/// Initializes a new instance of the <see cref="Workflow"/> class.
		/// </summary>
		public Workflow()
			: this(Guid.NewGuid())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Workflow"/> class.
		/// </summary>
		/// <param name="id">The ID.</param>
		public Workflow(Guid id)
			: base(id)
		{
			// The collection receives this workflow when it is constructed.
			steps = new WorkflowStepCollection(this);
		}
		#endregion

		#region [ Public Properties ]
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name of workflow.</value>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets the steps.
		/// </summary>
		public WorkflowStepCollection Steps
		{
			get { return steps; }
		}

		/// <summary>
		/// The mail server configuration and the events on which a run of this workflow sends mail.
		/// </summary>
		public EmailWorkflowNotificationConfig EmailWorkflowNotificationConfig
		{
			get { return emailWorkflowNotificationConfig; }
		}
		#endregion

		#region ICustomXmlSerializable Members

		public override void ReadXml(XmlReader reader)
		{
			while(reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element)
					continue;
                switch (reader.Name)
                {
					case workflowTag:
						if (reader.MoveToAttribute(idAttributeName))
						{
							// Parses the braced "B" form that WriteXml emits; a malformed id makes
							// the Guid constructor throw.
							Id = new Guid(reader.ReadContentAsString());
						}

						if (reader.MoveToAttribute(nameAttributeName))
						{
							name = reader.ReadContentAsString();
						}
						break;

					case stepsTag:
						if (!reader.IsEmptyElement)
						{
							// Moves to the first child. Each CreateFromReader call must advance
							// past its step, or this loop never ends. Steps are appended to any
							// already present.
							reader.Read();
							while (reader.IsStartElement())
							{
								steps.Add(XmlTools.CreateFromReader<WorkflowStep>(reader));
							}
						}
						break;

					case notificationCfgTag:
						if (reader.MoveToAttribute(mailConfigIdAttributeName))
						{
							emailWorkflowNotificationConfig.EMailConfigId = new Guid(reader.ReadContentAsString());
						}
						reader.MoveToElement();
						if (!reader.IsEmptyElement)
						{
							reader.Read();
							while (reader.IsStartElement())
							{
								emailWorkflowNotificationConfig.EmailNotifConfigs.Add(XmlTools.CreateFromReader<EmailNotificationEventConfig>(reader));
							}
						}
						break;

                    default:
                        log.Warn("XmlNode '{0}' is unknown!",reader.Name);
                        break;
                }
			}
		}

        public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(workflowTag);
			writer.WriteAttributeString(idAttributeName, Id.ToString("B"));
			writer.WriteAttributeString(nameAttributeName, name);

			// Always written, even with no steps; ReadXml skips an empty steps element.
			writer.WriteStartElement(stepsTag);
			foreach (WorkflowStep s in Steps)
			{
				s.WriteXml(writer);
			}
			writer.WriteEndElement(); // steps

			// Only a workflow that notifies at all carries the notification element.
			if (emailWorkflowNotificationConfig.EmailNotifConfigs.Count > 0 ||
				emailWorkflowNotificationConfig.EMailConfigId != Guid.Empty)
			{
				writer.WriteStartElement(notificationCfgTag);
				writer.WriteAttributeString(mailConfigIdAttributeName, emailWorkflowNotificationConfig.EMailConfigId.ToString("B"));
				foreach (EmailNotificationEventConfig config in emailWorkflowNotificationConfig.EmailNotifConfigs)
				{
					config.WriteXml(writer);
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement(); // workflow
		}
		#endregion
	}
}
