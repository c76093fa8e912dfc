/*
 * Turns the permission rows returned for a mailbox into attribute pairs that list users per access
 * right. PermissionHelper builds a fresh table of PermissionEntry items, one for each combination
 * of right, deny flag and inherited flag. It runs every row through GetMailboxPermissionAttribute,
 * which adds the row's user to each matching entry. It then yields each non-empty entry as its
 * parameter name paired with a string array of users. PermissionEntry is the accumulator: its user
 * list is created on the first Add and read back through HasList and GetArray.
 */
namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Management.Automation;
    using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
    using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;

    internal class PermissionEntry
    {
        /// <summary>
        /// Created lazily by Add, so it stays null until the first user is added. GetArray reports
        /// that state as null rather than an empty array.
        /// </summary>
        private List<string> list;

        public ExchangeVersion Version { get; private set; }

        public bool IsDeny { get; private set; }

        public bool IsInherited { get; private set; }

        public string Right { get; set; }

        public string ParameterName { get; set; }

        /// <summary>
        /// False both before any Add and for an empty list, so only entries holding at least one
        /// user are emitted.
        /// </summary>
        public bool HasList
        {
            get
            {
                if (this.list == null)
                {
                    return false;
                }

                if (this.list.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Version defaults to None. An entry marked Exchange_2007 is filled only when the caller's
        /// version is also Exchange_2007.
        /// </summary>
        public PermissionEntry(string right, string parameterName, bool isDeny = false, bool isInherited = false, ExchangeVersion version = ExchangeVersion.None)
        {
            this.Right = right;
            this.ParameterName = parameterName;
            this.Version = version;
            this.IsDeny = isDeny;
            this.IsInherited = isInherited;
        }

        public void Add(string item)
        {
            if (this.list == null)
            {
                this.list = new List<string>();
            }

            this.list.Add(item);
        }

        public string[] GetArray()
        {
            if (this.list == null)
            {
                return null;
            }

            return this.list.ToArray();
        }
    }

    internal static class PermissionHelper
    {
        /// <summary>
        /// Runs lazily as an iterator, so nothing executes until the result is enumerated. It
        /// yields nothing unless obj is a Collection&lt;PSObject&gt; and the output context holds
        /// at least one output value.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> GetMailboxPermissionAttributes(object obj, ECOutputContext outputContext, ECInputContext inpute, ExchangeVersion version)
        {
            var users = obj as Collection<PSObject>;

            if (users != null && outputContext != null && outputContext.OutputValue != null && outputContext.OutputValue.Count > 0)
            {
                // Holds four groups of seven rights, one group for each deny and inherited
                // combination. The table is rebuilt on every call, so users never carry over from
                // one call to the next.
                var permissionEntry = new List<PermissionEntry>();
                permissionEntry.Add(new PermissionEntry("FullAccess", "FullAccessUsers"));
                permissionEntry.Add(new PermissionEntry("ExternalAccount", "ExternalAccountUsers"));
                permissionEntry.Add(new PermissionEntry("DeleteItem", "DeleteItemUsers"));
                permissionEntry.Add(new PermissionEntry("ReadPermission", "ReadPermissionUsers"));
                permissionEntry.Add(new PermissionEntry("ChangePermission", "ChangePermissionUsers"));
                permissionEntry.Add(new PermissionEntry("ChangeOwner", "ChangeOwnerUsers"));
                permissionEntry.Add(new PermissionEntry("SendAs", "SendAsUsers", version: ExchangeVersion.Exchange_2007));

                permissionEntry.Add(new PermissionEntry("FullAccess", "FullAccessDenyUsers", true));
                permissionEntry.Add(new PermissionEntry("ExternalAccount", "ExternalAccountDenyUsers", true));
                permissionEntry.Add(new PermissionEntry("DeleteItem", "DeleteItemDenyUsers", true));
                permissionEntry.Add(new PermissionEntry("ReadPermission", "ReadPermissionDenyUsers", true));
                permissionEntry.Add(new PermissionEntry("ChangePermission", "ChangePermissionDenyUsers", true));
                permissionEntry.Add(new PermissionEntry("ChangeOwner", "ChangeOwnerDenyUsers", true));
                permissionEntry.Add(new PermissionEntry("SendAs", "SendAsDenyUsers", true, version: ExchangeVersion.Exchange_2007));

                permissionEntry.Add(new PermissionEntry("FullAccess", "FullAccessInheritedUsers", false, true));
                permissionEntry.Add(new PermissionEntry("ExternalAccount", "ExternalAccountInheritedUsers", false, true));
                permissionEntry.Add(new PermissionEntry("DeleteItem", "DeleteItemInheritedUsers", false, true));
                permissionEntry.Add(new PermissionEntry("ReadPermission", "ReadPermissionInheritedUsers", false, true));
                permissionEntry.Add(new PermissionEntry("ChangePermission", "ChangePermissionInheritedUsers", false, true));
                permissionEntry.Add(new PermissionEntry("ChangeOwner", "ChangeOwnerInheritedUsers", false, true));
                permissionEntry.Add(new PermissionEntry("SendAs", "SendAsInheritedUsers", false, true, ExchangeVersion.Exchange_2007));

                permissionEntry.Add(new PermissionEntry("FullAccess", "FullAccessDenyInheritedUsers", true, true));
                permissionEntry.Add(new PermissionEntry("ExternalAccount", "ExternalAccountDenyInheritedUsers", true, true));
                permissionEntry.Add(new PermissionEntry("DeleteItem", "DeleteItemDenyInheritedUsers", true, true));
                permissionEntry.Add(new PermissionEntry("ReadPermission", "ReadPermissionDenyInheritedUsers", true, true));
                permissionEntry.Add(new PermissionEntry("ChangePermission", "ChangePermissionDenyInheritedUsers", true, true));
                permissionEntry.Add(new PermissionEntry("ChangeOwner", "ChangeOwnerDenyInheritedUsers", true, true));
                permissionEntry.Add(new PermissionEntry("SendAs", "SendAsDenyInheritedUsers", true, true, ExchangeVersion.Exchange_2007));

                foreach (var user in users)
                {
                    var user_UserName = user.GetPropertyValue("User");
                    var user_AccessRightsList = ConverHelprer.ConvertPSObjectToList(user.GetPropertyPSObjectValue("AccessRights"));
                    // Only the first AccessRights element is matched, so further rights on the
                    // same row add nothing.
                    var user_AccessRights = user_AccessRightsList != null ? user_AccessRightsList.FirstOrDefault() : null;

                    // A row missing User or AccessRights, or whose Deny or IsInherited doesn't
                    // parse as a bool, ends the whole enumeration before the output loop. The call
                    // then yields no pairs at all, even for earlier valid rows.
                    if (user_AccessRights == null || user_UserName == null)
                    {
                        yield break;
                    }

                    bool user_Deny;
                    if (!bool.TryParse(user.GetPropertyValue("Deny"), out user_Deny))
                    {
                        yield break;
                    }

                    bool user_IsInherited;
                    if (!bool.TryParse(user.GetPropertyValue("IsInherited"), out user_IsInherited))
                    {
                        yield break;
                    }

                    // SendAs entries are marked Exchange_2007, so they are checked only when the
                    // caller passes Exchange_2007. All other entries are checked for every row.
                    foreach (var pEntry in permissionEntry)
                    {
                        if (pEntry.Version != ExchangeVersion.Exchange_2007)
                        {
                            GetMailboxPermissionAttribute(pEntry, user_AccessRights, user_Deny, user_IsInherited, user_UserName);
                        }
                        else if (version == ExchangeVersion.Exchange_2007)
                        {
                            GetMailboxPermissionAttribute(pEntry, user_AccessRights, user_Deny, user_IsInherited, user_UserName);
                        }
                    }
                }

                // Pairs come out in table order. For example, two non-deny, non-inherited
                // FullAccess rows for users A and B give ("FullAccessUsers", ["A", "B"]).
                foreach (var p in permissionEntry)
                {
                    if (p.HasList)
                    {
                        yield return new KeyValuePair<string, object>(p.ParameterName, p.GetArray());
                    }
                }
            }
        }

        /// <summary>
        /// The right must be a substring of the row's rights text, and both flags must match
        /// exactly. A row that matches several entries is added to each of them. For example, a
        /// FullAccess row with Deny=true and IsInherited=false lands only in FullAccessDenyUsers.
        /// </summary>
        private static void GetMailboxPermissionAttribute(PermissionEntry permissionEntry, string rights, bool deny, bool isInherited, string user)
        {
            if (rights.Contains(permissionEntry.Right) && deny == permissionEntry.IsDeny && isInherited == permissionEntry.IsInherited)
            {
                permissionEntry.Add(user);
            }
        }
    }
}
