/*
 * Links one e-mail configuration, identified by a Guid that stays Guid.Empty until set, to a list
 * of notification rules. The list field is readonly, so callers can edit its contents but cannot
 * replace it.
 */
using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class EmailWorkflowNotificationConfig
    {
        private Guid _emailConfigId = Guid.Empty;
        private readonly List<EmailNotificationEventConfig> _emailNotifConfigs = new List<EmailNotificationEventConfig>();

        public Guid EMailConfigId
        {
            get { return _emailConfigId; }
            set { _emailConfigId = value; }
        }

        public List<EmailNotificationEventConfig> EmailNotifConfigs
        {
            get { return _emailNotifConfigs; }
        }
    }
}
