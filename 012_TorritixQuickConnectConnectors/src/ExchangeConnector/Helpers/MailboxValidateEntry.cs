/*
 * Holds five lists of strings, one each for shared, room, equipment, discovery and linked
 * mailboxes. It has no logic, and each list stays null until a caller assigns it.
 */
namespace Torritix.QuickConnect.Connectors.ExchangeConnector.Helpers
{
    using System.Collections.Generic;

    public class MailboxValidateEntry
    {
        public List<string> SharedMailboxList
        {
            get;
            set;
        }

        public List<string> RoomMailboxList
        {
            get;
            set;
        }

        public List<string> EquipmentMailboxList
        {
            get;
            set;
        }

        public List<string> DiscoveryMailboxList
        {
            get;
            set;
        }

        public List<string> LinkedMailboxList
        {
            get;
            set;
        }
    }
}
