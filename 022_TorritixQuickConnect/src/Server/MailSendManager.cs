using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using NLog;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Builds e-mail reports for finished workflow runs and sends them on background threads, one
    /// thread per mail configuration.
    /// </summary>
    internal class MailSendManager
    {
        private class CredentialsCallback : ICredentialsByHost
        {
            public EmailSmtpConfig cfg;
            public NetworkCredential GetCredential(string host, int port, string authenticationType)
            {
                return (new NetworkCredential(cfg.UserName, cfg.UserPassword.Value));
            }
        }

        private static readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        internal void WorkflowsExecutionProgressHandler(object sender, Torritix.QuickConnect.Server.Execution.WorkflowExecution.WorkflowExecutionProgressEventArgs eventArgs)
        {
            ExecutionMode mode = eventArgs.Status.Mode;
            ExecutionStage stage = eventArgs.Status.Stage;

            // Test runs are reported only when they were stopped; every other test stage is
            // dropped here.
            if ((mode == ExecutionMode.TestMode) && (stage != ExecutionStage.Stopped))
            {
                return;
            }

            // Only terminal stages produce a report; progress updates in other stages are ignored.
            switch (stage)
            {
                case ExecutionStage.Finished:
                case ExecutionStage.Failed:
                case ExecutionStage.Stopped:
                    CheckAndSendRunResultsNotification(eventArgs, eventArgs.Status.ServiceName);
                    break;
            }
        }

        private void CheckAndSendRunResultsNotification(Torritix.QuickConnect.Server.Execution.WorkflowExecution.WorkflowExecutionProgressEventArgs eventArgs, string serviceName)
        {
            List<ServiceModel.Internal.EmailNotificationEventConfig> notificationConfigurations = this.GetNotificationConfigurations(eventArgs.WorkflowConfig, eventArgs.Status);

            Dictionary<EmailConfig, List<MailMessage>> messagesForSend = this.GetMessagesForSend(notificationConfigurations,
                                                                                                 eventArgs.WorkflowConfig, eventArgs.Status, serviceName);

            this.SendMessages(messagesForSend);
        }

        public List<ServiceModel.Internal.EmailNotificationEventConfig> GetNotificationConfigurations(Workflow workflow, WorkflowStatus workflowStatus)
        {
            List<ServiceModel.Internal.EmailNotificationEventConfig> notificationConfigurations = new List<ServiceModel.Internal.EmailNotificationEventConfig>();

            // A notification config is picked at most once per run: every add is followed by
            // continue or break.
            foreach (var notificationConfig in workflow.EmailWorkflowNotificationConfig.EmailNotifConfigs)
            {
                if (notificationConfig.EMailNotificationEvent == EMailNotificationEvents.WorkflowCompleted)
                {
                    notificationConfigurations.Add(notificationConfig);
                    continue;
                }
                // Any workflow-level error message makes every config notify, whatever its step
                // filters or ignore flags say.
                if (!string.IsNullOrEmpty(workflowStatus.ErrorMessage))
                {
                    notificationConfigurations.Add(notificationConfig);
                    continue;
                }

                List<int> notifyingSteps = notificationConfig.GetNotificationStepsIndexes(workflow.Steps.Count);
                // The scan stops at the first step that qualifies, so later steps are not checked
                // for this config.
                foreach (var stepStatus in workflowStatus.StepStatuses)
                {
                    // meaning there are create errors
                    if (!notificationConfig.IgnoreMappingErrors
                        && CheckStepRunHasMappingErrors(stepStatus, workflow))
                    {
                        notificationConfigurations.Add(notificationConfig);
                        break;
                    }

                    if (CheckStepRunHasNonFatalErrors(stepStatus, workflow))
                    {
                        // With IgnoreNonFatalErrors set, a non-fatal error still notifies when
                        // NotifyAllSteps is off and the step's order is not in the notifying list.
                        if (notificationConfig.IgnoreNonFatalErrors == false ||
                            (notificationConfig.NotifyAllSteps == false && !notifyingSteps.Contains(workflow.Steps[stepStatus.StepId].OrderInWorkflow)))
                        {
                            notificationConfigurations.Add(notificationConfig);
                            break;
                        }
                    }
                }
            }

            return notificationConfigurations;
        }

        /// <summary>
        /// True when either the source or target connection of the step has a CreateErrors counter
        /// above zero; a missing counter counts as no error.
        /// </summary>
        public bool CheckStepRunHasMappingErrors(WorkflowStepStatus stepStatus, Workflow workflow)
        {
            IQcCounter counter = null;
            return (stepStatus.Counters.TryGetValue(
                         new ObjectsCounterDescriptor(QcCounterType.OperationCreationErrors, workflow.Steps[stepStatus.StepId].SourceConnectionId),
                         out counter)
                     && counter.Value > 0)
                    || (stepStatus.Counters.TryGetValue(
                         new ObjectsCounterDescriptor(QcCounterType.OperationCreationErrors, workflow.Steps[stepStatus.StepId].TargetConnectionId),
                         out counter)
                     && counter.Value > 0);
        }

        /// <summary>
        /// True when the operation-creation-errors or failed-operations counter of the step is
        /// above zero.
        /// </summary>
        public bool CheckStepRunHasNonFatalErrors(WorkflowStepStatus stepStatus, Workflow workflow)
        {
            IQcCounter counter = null;
            return (stepStatus.Counters.TryGetValue(
                         WellKnownCounterDescriptors.OperationCreationErrorsCounterDescriptor,
                         out counter)
                     && counter.Value > 0)
                    || (stepStatus.Counters.TryGetValue(
                         WellKnownCounterDescriptors.FailedOperationsCounterDescriptor,
                         out counter)
                     && counter.Value > 0);
        }

        /// <summary>
        /// Returns at most one key, the workflow's configured mail config, with one message per
        /// selected notification config; an unknown config id yields an empty dictionary and
        /// nothing is sent.
        /// </summary>
        public Dictionary<EmailConfig, List<MailMessage>> GetMessagesForSend(List<ServiceModel.Internal.EmailNotificationEventConfig> notifConfigs, Workflow workflow, WorkflowStatus workflowStatus, string serviceName)
        {
            Dictionary<EmailConfig, List<MailMessage>> messagesWithConfigsForSend = new Dictionary<EmailConfig, List<MailMessage>>();

            Dictionary<Guid, EmailConfig> mailConfigs =
                MailConfigurationsManager.EnumerateMailConfigs().ToDictionary(c => c.Id);

            // Passwords are decrypted in place on the freshly enumerated configs so the SMTP
            // credential callback can read the plain value.
            DecryptPasswords(mailConfigs);

            Guid configId = workflow.EmailWorkflowNotificationConfig.EMailConfigId;
            if (mailConfigs.ContainsKey(configId))
            {
                foreach (var notifConfig in notifConfigs)
                {
                    EmailConfig currentConfig = mailConfigs[configId];
                    if (!messagesWithConfigsForSend.ContainsKey(currentConfig))
                    {
                        messagesWithConfigsForSend.Add(currentConfig, new List<MailMessage>());
                    }

                    var message = this.GenerateMailMessage(workflow, workflowStatus, currentConfig, serviceName, notifConfig);
                    messagesWithConfigsForSend[currentConfig].Add(message);
                }
            }

            return messagesWithConfigsForSend;
        }

        private void DecryptPasswords(Dictionary<Guid, EmailConfig> mailConfigs)
        {
            foreach (var currentConfig in mailConfigs.Values)
            {
                switch (currentConfig.ConfigType)
                {
                    case EmailConfigType.Smtp:
                        EmailSmtpConfig smtpConfig = currentConfig.Config as EmailSmtpConfig;
                        if (smtpConfig.UserPassword.IsEncrypted)
                        {
                            smtpConfig.UserPassword.Value = ServiceEnvironment.Instance.SharedEncryption.DecryptString(smtpConfig.UserPassword.EncryptedValue);
                        }
                        break;
                    case EmailConfigType.Exchange:
                    default:
                        // Only SMTP is handled; a MAPI or unknown config anywhere in the
                        // enumeration throws, even if this workflow does not use it.
                        throw new NotSupportedException();
                }
            }
        }

        private MailMessage GenerateMailMessage(Workflow workflow, WorkflowStatus workflowStatus, EmailConfig mailConfig, string serviceName, ServiceModel.Internal.EmailNotificationEventConfig notifConfig)
        {
            var from = GetFromField(mailConfig);
            var tos = new MailAddressCollection();
            // Recipients may be separated by semicolons; they are turned into commas because
            // MailAddressCollection.Add parses a comma-separated list.
            tos.Add(notifConfig.EMailRecipients.Replace(";", ","));

            string body = MailHtmlBuilder.GetHtmlForWorkflowRun(workflow, workflowStatus, serviceName);
            MailSendManager._log.Debug(body);

            AlternateView view = AlternateView.CreateAlternateViewFromString(body, null, "text/html");
            // Images are attached only when the generated HTML refers to them, keeping unused
            // attachments out of the message.
            foreach (string imageId in MailHtmlBuilder.IMAGE_IDs)
            {
                if (!MailHtmlBuilder.HasImage(body, imageId)) continue;

                // The ContentId must equal the image id so the HTML can reference it as an inline
                // cid resource.
                LinkedResource resource = new LinkedResource(MailHtmlBuilder.GetImageById(imageId), "image/png")
                {
                    ContentId = imageId,
                    TransferEncoding = System.Net.Mime.TransferEncoding.Base64
                };

                view.LinkedResources.Add(resource);
            }


            var message = new MailMessage()
            {
                From = from,
                Subject = notifConfig.EMailSubject,
            };

            message.AlternateViews.Add(view);

            foreach (var to in tos)
            {
                message.To.Add(to);
            }

            return message;
        }

        private MailAddress GetFromField(EmailConfig mailConfig)
        {
            switch (mailConfig.ConfigType)
            {
                case EmailConfigType.Smtp:
                    EmailSmtpConfig smtpConfig = mailConfig.Config as EmailSmtpConfig;
                    return new MailAddress(smtpConfig.SenderEmail, smtpConfig.SenderName);
                case EmailConfigType.Exchange:
                default:
                    throw new NotSupportedException();
            }
        }


        private void SendMessages(Dictionary<EmailConfig, List<MailMessage>> messagesForSend)
        {
            // The dictionary is copied to an array so each thread gets its own key/value pair.
            foreach (KeyValuePair<EmailConfig, List<MailMessage>> conversation in messagesForSend.ToArray())
            {
                var ts = new ParameterizedThreadStart(SendMessageThreadBody);
                var t = new Thread(ts);
                t.Start(conversation);
            }
        }

        private void SendMessageThreadBody(object param)
        {
            KeyValuePair<EmailConfig, List<MailMessage>> conversation = (KeyValuePair<EmailConfig, List<MailMessage>>)param;
            MailSendManager.SendSmtp(conversation.Key, conversation.Value);
        }

        private static void SendSmtp(EmailConfig config, List<MailMessage> messages)
        {
            EmailSmtpConfig smtpConfig = config.Config as EmailSmtpConfig;
            var client = new SmtpClient(smtpConfig.SmtpServer, smtpConfig.SmtpPort)
            {
                EnableSsl = smtpConfig.UseSSL,
            };
            // Default Windows credentials are used only when explicit credentials are turned off.
            client.UseDefaultCredentials = !smtpConfig.UseCredentials;

            if (smtpConfig.UseCredentials)
            {
                // Credentials are supplied through a callback that builds a NetworkCredential from
                // the config on each request.
                client.Credentials = new CredentialsCallback() { cfg = smtpConfig };
            }

            foreach (var message in messages)
            {
                // A failing message is logged at debug level and skipped so the remaining messages
                // still go out.
                try
                {
                    client.Send(message);
                }
                catch (Exception ex)
                {
                    MailSendManager._log.DebugException(string.Format("Error when sending a message (from '{0}' to '{1}' with subject '{2}')", message.From, message.To, message.Subject), ex);
                }
            }
        }

        /// <summary>
        /// Shortens a subject to at most 180 UTF-8 bytes; once cut, the limit drops to 177 so the
        /// three-character suffix still fits. Example: 200 single-byte characters become 177
        /// characters plus three dots.
        /// </summary>
        private string CorrectSubjectLength(string inSubject)
        {
            if (String.IsNullOrEmpty(inSubject))
            {
                return inSubject;
            }

            const int maxSubjectLen = 180;
            try
            {
                char[] charArray = inSubject.ToCharArray();
                int charsCount = charArray.Length;
                int currentMaxLen = maxSubjectLen;

                while ((charsCount > 0) && (UTF8Encoding.UTF8.GetByteCount(charArray, 0, charsCount) > currentMaxLen))
                {
                    (charsCount)--;
                    currentMaxLen = maxSubjectLen - 3; // Reduce the limit after at least one cut has been made
                }

                if (charsCount == charArray.Length)
                {
                    return inSubject;
                }

                return new String(charArray, 0, charsCount) + "...";
            }
            catch (Exception)
            {
                // Any failure during trimming leaves the subject unchanged.
                return inSubject;
            }
        }
    }
}
