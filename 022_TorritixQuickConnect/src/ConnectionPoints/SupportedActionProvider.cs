/*
 * Reports which actions a connection supports, using the password configuration as the only
 * source. A connection that is the source of at least one password synchronization rule gets the
 * PasswordSync action; any other connection gets an empty list.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.QcPasswordService;

namespace Torritix.QuickConnect.ConnectionPoints
{
    class SupportedActionProvider
    {
        public const string PasswordSyncAction = "PasswordSync";

        private PasswordConfiguration passwordConfiguration;

        public SupportedActionProvider(PasswordConfiguration passwordConfiguration)
        {
            this.passwordConfiguration = passwordConfiguration;
        }

        public List<string> GetSupportedActions(Guid connectionId)
        {
            var result = new List<string>();
            if (passwordConfiguration.SourceConnections.Contains(connectionId))
            {
                result.Add(PasswordSyncAction);
            }
            return result;
        }
    }
}
