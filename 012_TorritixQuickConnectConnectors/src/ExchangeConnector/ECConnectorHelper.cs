using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
using Torritix.QuickConnect.Connectors.ExchangeConnector.Helpers;
using Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell;
using Torritix.QuickConnect.Connectors.ExchangeConnector.Properties;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    /// <summary>
    /// This class contains many common helpers that used by this connector
    /// </summary>
    internal static class ECConnectorHelper
    {
        #region Get Common Info From Psobject

        /// <summary>
        /// Get the anchor value
        /// </summary>
        /// <param name="psObject">Object that contains the anchor info</param>
        /// <param name="anchorID">Anchor Name</param>
        /// <returns>The anchor value</returns>
        public static string GetObjectID(PSObject psObject, string anchorID)
        {
            // The name comparison is case-sensitive, and null is returned when the anchor is
            // absent.
            foreach (PSPropertyInfo propertyInfo in psObject.Properties)
            {
                if (propertyInfo.Name == anchorID)
                {
                    return propertyInfo.Value.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Merge Exchange object
        /// </summary>
        /// <param name="source">source object</param>
        /// <param name="target">target object</param>
        public static void MergeExchangeObject(ExchangeObject source, ExchangeObject target)
        {
            foreach (KeyValuePair<string, object> kv in source.Properties)
            {
                // Properties already on the target win, and only keys missing from it are copied
                // over.
                if (!target.Properties.ContainsKey(kv.Key))
                {
                    target.Properties.Add(kv.Key, kv.Value);
                }
            }
        }

        /// <summary>
        /// Get all composited arrtibutes to certain array
        /// </summary>
        /// <param name="source">A collection of source object</param>
        /// <param name="target">A target object that will contains composited arrtibutes</param>
        /// <param name="targetAttribute">Be used to compose childs arrtibutes</param>
        /// <param name="sourceAttribute">A new name of composited aggregate attribute</param>
        public static void GetCompositeAttribute(Collection<PSObject> source, ExchangeObject target, string targetAttribute, string sourceAttribute)
        {
            if (source == null)
            {
                return;
            }

            List<string> value = new List<string>();

            // A result without the property contributes a null entry, so the array length always
            // equals the result count.
            foreach (PSObject ps in source)
            {
                string v1 = GetPropertyValue(ps, targetAttribute);
                value.Add(v1);
            }

            if (value.Count != 0)
            {
                // An existing attribute is never overwritten, and an empty source adds nothing.
                if (!target.Properties.Any(x => x.Key == sourceAttribute))
                {
                    target.Properties.Add(sourceAttribute, value.ToArray());
                }
            }
        }

        /// <summary>
        /// When the cmdlet output is a collection of PSObjects, it can be difficult to get the 
        /// PSObject that matches a given ExchangeObject.
        /// 
        /// This function uses a given anchor to determine the PSObject that pertains to the
        /// given ExchangeObject
        /// </summary>
        public static ExchangeObject GetExchangeObject(string anchorName, List<ExchangeObject> exObjects, PSObject psObject)
        {
            string anchorValue = null;

            foreach (PSPropertyInfo propertyInfo in psObject.Properties)
            {
                if (propertyInfo.Name == anchorName)
                {
                    // Without a matching anchor, anchorValue stays null and Find compares each
                    // ObjectId against null, ignoring case.
                    anchorValue = propertyInfo.Value.ToString();
                    break;
                }
            }

            return exObjects.Find(
                delegate(ExchangeObject o)
                {
                    return string.Compare(o.ObjectId, anchorValue, true) == 0;
                }
            );
        }

        /// <summary>
        /// Gets the attribute's value string from PSObject
        /// Note: the cmdlet return value would be a collection of PSObject,ollection contains an event Or contains no items,
        /// we need the value of a specified PSObject.
        /// </summary>
        /// <param name="ps">the PSObject to get value</param>
        /// <param name="name">the attribute's name string to get</param>
        /// <returns>attribute's value string from the PSObject</returns>
        public static string GetPropertyValue(this PSObject ps, string name)
        {
            PSPropertyInfo cpi = ps.Properties[name];

            // A property that is missing and a property whose value is null both return null.
            if (cpi == null || cpi.Value == null)
            {
                return null;
            }

            return cpi.Value.ToString();
        }

        /// <summary>
        /// Get attribute's value
        /// </summary>
        /// <param name="ps">PSObject</param>
        /// <param name="name">attribute's name</param>
        /// <returns>value </returns>
        public static PSObject GetPropertyPSObjectValue(this PSObject ps, string name)
        {
            PSPropertyInfo cpi = ps.Properties[name];

            if (cpi == null || cpi.Value == null)
            {
                return null;
            }

            // The value is wrapped in a new PSObject so its own properties can be read.
            return new PSObject(cpi.Value);
        }

        #endregion

        #region Get Composite Attribute

        /// <summary>
        /// Combine post excute get mailbox move request, archive attribute to one method
        /// </summary>
        /// <param name="obj">the object to import</param>
        /// <param name="outputContext">the activity output context</param>
        /// <param name="input">the activity input context</param>
        /// <returns>the composite attributes</returns>
        public static IEnumerable<KeyValuePair<string, object>> GetMailboxDelegatePostExecute(object obj, ECOutputContext outputContext, ECInputContext input)
        {
            // The four groups are yielded in a fixed order. If two of them ever produced the same
            // key, whichever consumer reads the pairs decides which value counts.
            foreach (KeyValuePair<string, object> attr in GetMoveMailboxAttribute(obj, outputContext))
            {
                yield return attr;
            }

            foreach (KeyValuePair<string, object> attr in GetArchiveAttribute(obj, outputContext, "Archive", "ArchiveDatabase"))
            {
                yield return attr;
            }

            foreach (KeyValuePair<string, object> attr in GetArchiveAttribute(obj, outputContext, "RemoteArchive", "ArchiveDomain"))
            {
                yield return attr;
            }

            foreach (KeyValuePair<string, object> attr in GetEnableMoveRequestAttribute(obj, outputContext))
            {
                yield return attr;
            }
        }

        /// <summary>
        /// Get MoveMailboxTo composite attribute value
        /// </summary>
        /// <param name="obj">Mailbox exchange cmdlet result</param>
        /// <param name="outputContext">Activity output</param>
        /// <returns>Composite attributes</returns>
        public static IEnumerable<KeyValuePair<string, object>> GetMoveMailboxAttribute(object obj, ECOutputContext outputContext)
        {
            PSObject mailboxObj = obj as PSObject;
            if (mailboxObj != null)
            {
                // No attribute is produced unless the activity returned at least one result. An
                // empty result yields nothing, not a false or null value.
                if (outputContext != null && outputContext.OutputValue != null && outputContext.OutputValue.Count != 0)
                {
                    string database = GetPropertyValue(mailboxObj, "Database");
                    string moveSource = GetPropertyValue(mailboxObj, "MailboxMoveSourceMDB");
                    string moveTarget = GetPropertyValue(mailboxObj, "MailboxMoveTargetMDB");
                    string status = GetPropertyValue(mailboxObj, "MailboxMoveStatus");

                    // If either move database is missing, no move is in progress, so the current
                    // Database is reported. A failed move reports the source database, where the
                    // mailbox stayed. Any other status reports the target.
                    if (string.IsNullOrEmpty(moveSource) || string.IsNullOrEmpty(moveTarget))
                    {
                        yield return new KeyValuePair<string, object>("MoveMailboxTo", database);
                    }
                    else if (string.Compare(status, "Failed", true) == 0)
                    {
                        yield return new KeyValuePair<string, object>("MoveMailboxTo", moveSource);
                    }
                    else
                    {
                        yield return new KeyValuePair<string, object>("MoveMailboxTo", moveTarget);
                    }
                }
            }
        }

        /// <summary>
        /// Get Archive Attribute composite value
        /// </summary>
        /// <param name="obj">Mailbox exchange cmdlet result</param>
        /// <param name="outputContext">Activity output</param>
        /// <param name="attributeName">The name of attribute's attribute</param>
        /// <param name="refProvertyName">The name of the property name from psobject which the value is used to determine if the attribute value from psobject is true or false</param>
        /// <returns>Composite attributes</returns>
        private static IEnumerable<KeyValuePair<string, object>> GetArchiveAttribute(object obj, ECOutputContext outputContext, string attributeName, string refProvertyName)
        {
            PSObject mailboxObj = obj as PSObject;
            if (mailboxObj != null && outputContext != null && outputContext.OutputValue != null && outputContext.OutputValue.Count != 0)
            {
                // The flag depends only on whether the reference property has a value. For
                // example, an ArchiveDatabase of "ArchDB1" gives Archive = true, and a null or
                // empty one gives false.
                string database = GetPropertyValue(mailboxObj, refProvertyName);
                if (string.IsNullOrEmpty(database))
                {
                    yield return new KeyValuePair<string, object>(attributeName, false);
                }
                else
                {
                    yield return new KeyValuePair<string, object>(attributeName, true);
                }
            }
        }

        /// <summary>
        /// Get EnableMoveRequest Composite attribute
        /// </summary>
        /// <param name="obj">Mailbox exchange cmdlets result object</param>
        /// <param name="outputContext">Activity output</param>
        /// <returns>Composite attributes</returns>
        private static IEnumerable<KeyValuePair<string, object>> GetEnableMoveRequestAttribute(object obj, ECOutputContext outputContext)
        {
            PSObject mailboxObj = obj as PSObject;
            if (mailboxObj != null && outputContext != null && outputContext.OutputValue != null && outputContext.OutputValue.Count != 0)
            {
                string status = GetPropertyValue(mailboxObj, "MailboxMoveStatus");

                // Both an empty status and "None" in any case count as no move request. Every
                // other status, including Completed or Failed, reports MoveRequestEnabled = true.
                if (string.IsNullOrEmpty(status) || status.ToLower() == "none")
                {
                    yield return new KeyValuePair<string, object>("MoveRequestEnabled", false);
                }
                else
                {
                    yield return new KeyValuePair<string, object>("MoveRequestEnabled", true);
                }
            }
        }

        #endregion

        #region Add Command Parameters

        /// <summary>
        /// Use for add parameters to PreExecute
        /// </summary>
        /// <param name="command">Command which be isued to run cmdlet</param>
        /// <param name="parameters">Save all parameters to be used to run cmdlet</param>
        public static void AddConfirm(Command command, ECParameters parameters)
        {
            // Each Add* helper leaves any value the caller supplied in place and only adds its
            // default when the key is missing from the input parameters.
            if (!parameters.ContainsKey("Confirm"))
            {
                command.Parameters.Add(new CommandParameter("Confirm", false));
            }
        }

        /// <summary>
        /// Add Force param to remove LineManager need mailbox by one person (self).
        /// </summary>
        /// <param name="command">Command which is issued to run cmdlet.</param>
        /// <param name="parameters">Save all parameters to be used to run cmdlet.</param>
        public static void AddForce(Command command, ECParameters parameters)
        {
            if (!parameters.ContainsKey("Force"))
            {
                // Force is added as true only when the caller has not set it.
                command.Parameters.Add("Force", true);
            }
        }

        /// <summary>
        /// Add Forece param to Update-MailUser operation
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Save all parameters to be used to run cmdlet</param>
        public static void AddForceUpgrade(Command command, ECParameters parameters)
        {
            if (!parameters.ContainsKey("ForceUpgrade"))
            {
                command.Parameters.Add("ForceUpgrade", true);
            }
        }

        /// <summary>
        /// Add ManagedFolderMailboxPolicyAllowed param
        /// This parameter used when update-mailbox only
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Save all parameters to be used to run cmdlet</param>
        public static void AddManagedFolderMailboxPolicyAllowed(Command command, ECParameters parameters)
        {
            if (!parameters.ContainsKey("ManagedFolderMailboxPolicyAllowed"))
            {
                command.Parameters.Add("ManagedFolderMailboxPolicyAllowed", true);
            }
        }

        /// <summary>
        /// Convert LinkedCredentialLogin and LinkedCredentialPassword parameter to PSCredential
        /// <remarks>
        /// LinkedCredentialLogin and LinkedCredentialPassword both must exit or omt together in params!
        /// </remarks>
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Parameters to be used to run cmdlet</param>
        public static void UpdateLinkedCredential(Command command, ECParameters parameters)
        {
            // Login and password must come together. Either one on its own throws before the
            // command is changed.
            if (parameters.ContainsKey("LinkedCredentialPassword") && !parameters.ContainsKey("LinkedCredentialLogin"))
            {
                throw new Exception("Parameter LinkedCredentialPassword not valid without LinkedCredentialLogin.");
            }

            if (parameters.ContainsKey("LinkedCredentialLogin") && !parameters.ContainsKey("LinkedCredentialPassword"))
            {
                throw new Exception("Parameter LinkedCredentialLogin not valid without LinkedCredentialPassword.");
            }

            CommandParameter cpPassword = null;
            // If neither credential parameter is present, the command is left untouched.
            if (parameters.ContainsKey("LinkedCredentialLogin"))
            {
                string login = parameters["LinkedCredentialLogin"].ToString();
                // The two checks above guarantee a password is present here, so the empty-string
                // fallback is never reached.
                string password = parameters.ContainsKey("LinkedCredentialPassword")
                                    ? parameters["LinkedCredentialPassword"].ToString()
                                    : string.Empty;

                CommandParameter cpLogin = null;
                // Matching ignores case. If the name appears more than once, the last match wins,
                // and only that one is removed.
                foreach (CommandParameter cp in command.Parameters)
                {
                    if (string.Compare(cp.Name, "LinkedCredentialLogin", true) == 0)
                    {
                        cpLogin = cp;
                    }

                    if (string.Compare(cp.Name, "LinkedCredentialPassword", true) == 0)
                    {
                        cpPassword = cp;
                    }
                }

                if (null != cpLogin)
                {
                    command.Parameters.Remove(cpLogin);
                }

                if (null != cpPassword)
                {
                    command.Parameters.Remove(cpPassword);
                }

                // Login and password are replaced by a single LinkedCredential built from them, so
                // the cmdlet never receives the two separate parameters.
                command.Parameters.Add("LinkedCredential", ConverHelprer.GetPSCredential(login, password));
            }
        }

        /// <summary>
        /// Convert Password which format are string to SecureString
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Parameters to be used to run cmdlet</param>
        public static void AddPassword(Command command, ECParameters parameters)
        {
            if (parameters.ContainsKey("Password"))
            {
                // The value is read from the parameter set before the command's plain-text
                // Password is removed, then re-added as a SecureString.
                object passwordValue = parameters["Password"];
                RemoveParater(command, "Password");
                command.Parameters.Add("Password", ConverHelprer.ConvertStringToSecureString(passwordValue.ToString()));
            }
        }

        /// <summary>
        /// Add ResultSize param to remove 1000 entries limit.
        /// This param is include in following cmdlet: Get-MailUser, Get-DistributionGroup, Get-MoveRequest,
        /// Get-MailboxPermission, Get-DistributionGroupMember, Get-Mailbox, Get-MailContact, Get-UMMailbox, Get-UMPIN
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Parameters to be used to run cmdlet</param>
        public static void AddResultSize(Command command, ECParameters parameters)
        {
            if (!parameters.ContainsKey("ResultSize"))
            {
                // "Unlimited" lifts the cmdlet's default result cap for the cmdlets listed above,
                // unless the caller passed their own ResultSize.
                command.Parameters.Add("ResultSize", "Unlimited");
            }
        }

        /// <summary>
        /// Add Denyparam to ensure trustee use  the config of boss 
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet.</param>
        /// <param name="parameters">Save all parameters to be used to run cmdlet.</param>
        public static void AddDeny(Command command, ECParameters parameters)
        {
            if (!parameters.ContainsKey("Deny"))
            {
                command.Parameters.Add("Deny", true);
            }
        }

        /// <summary>
        /// Convert RecipientTypeDetails param to cmdlet supported param.
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet.</param>
        /// <param name="parameters">Parameters to be used to run cmdlet.</param>
        public static void AddRecipientTypeDetailsForCreate(Command command, ECParameters parameters)
        {
            if (parameters.ContainsKey("RecipientTypeDetails"))
            {
                object parametersValue = parameters["RecipientTypeDetails"];

                RemoveParater(command, "RecipientTypeDetails");

                // The create cmdlet takes switch parameters instead of a RecipientTypeDetails
                // value. UserMailbox and LinkedMailbox add no switch, and any value not listed
                // throws after the original parameter has already been removed.
                switch (parametersValue.ToString())
                {
                    case "UserMailbox":
                    case "LinkedMailbox":
                        break;
                    case "SharedMailbox":
                        command.Parameters.Add("Shared");
                        break;
                    case "RoomMailbox":
                        command.Parameters.Add("Room");
                        break;
                    case "EquipmentMailbox":
                        command.Parameters.Add("Equipment");
                        break;
                    case "DiscoveryMailbox":
                        command.Parameters.Add("Discovery");
                        break;
                    default:
                        throw new Exception(string.Format("The following attributes \"RecipientTypeDetails\" has value do not support: {0}.", parametersValue));
                }
            }
        }

        /// <summary>
        /// Convert RecipientTypeDetails param to cmdlet supported param.
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet.</param>
        /// <param name="parameters">Parameters to be used to run cmdlet.</param>
        public static void AddRecipientTypeDetailsForUpdate(Command command, ECParameters parameters)
        {
            if (parameters.ContainsKey("RecipientTypeDetails"))
            {
                object parametersValue = parameters["RecipientTypeDetails"];

                RemoveParater(command, "RecipientTypeDetails");

                // The update cmdlet takes a Type value instead. LinkedMailbox and DiscoveryMailbox
                // are accepted on create but throw here.
                switch (parametersValue.ToString())
                {
                    case "UserMailbox":
                        command.Parameters.Add("Type", "Regular");
                        break;
                    case "SharedMailbox":
                        command.Parameters.Add("Type", "Shared");
                        break;
                    case "RoomMailbox":
                        command.Parameters.Add("Type", "Room");
                        break;
                    case "EquipmentMailbox":
                        command.Parameters.Add("Type", "Equipment");
                        break;
                    default:
                        throw new Exception(string.Format("The following attributes \"RecipientTypeDetails\" has value do not support: {0}.", parametersValue));
                }
            }
        }

        #endregion

        #region Common Activities Generator

        /// <summary>
        /// Mailbox bacic info operation which are create operation and other operations are same.
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Parameters to be used to run cmdlet</param>
        public static void MailboxBasic(Command command, ECParameters parameters)
        {
            AddConfirm(command, parameters);
            AddManagedFolderMailboxPolicyAllowed(command, parameters);
            UpdateLinkedCredential(command, parameters);
        }

        /// <summary>
        /// Mail enable basic setting, include confirm and forceupgrade.
        /// This operation used in mailuser and mailContact object type when operation type are create and update.
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Parameters to be used to run cmdlet</param>
        public static void Update_MailEnableBasic(Command command, ECParameters parameters)
        {
            AddConfirm(command, parameters);
            AddForceUpgrade(command, parameters);
        }

        /// <summary>
        /// Mail enable basic setting, include confirm.
        /// This operation used in mailuser and mailContact object type when operation type is create.
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Parameters to be used to run cmdlet</param>
        public static void Create_MailEnableBasic(Command command, ECParameters parameters)
        {
            AddConfirm(command, parameters);
        }

        /// <summary>
        /// Import basic setting, included result size.
        /// This operation will used when schema class operatiton type are import.
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Parameters to be used to run cmdlet</param>
        public static void ImportBasic(Command command, ECParameters parameters)
        {
            AddResultSize(command, parameters);
        }

        /// <summary>
        /// Import basic setting, included result size, and copy identity's value to new parameter.
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Parameters to be used to run cmdlet</param>
        public static void ReImportBasic(Command command, ECParameters parameters)
        {
            AddResultSize(command, parameters);
            object cpValue = null;
            // When Identity is already on the command, its value is kept. Otherwise it is copied
            // from the input parameters, and if the input has none either, Identity is added with
            // a null value.
            for (int i = 0; i != command.Parameters.Count; i++)
            {
                if (string.Compare(command.Parameters[i].Name, "Identity", true) == 0)
                {
                    cpValue = command.Parameters[i].Value;
                }
            }

            if (cpValue == null)
            {
                parameters.TryGetValue("Identity",out cpValue);                
                command.Parameters.Add(new CommandParameter("Identity", cpValue));                
            }

        }

        /// <summary>
        /// Delete basic setting, included confirm.
        /// This operation will used when schema class operatiton type are delete.
        /// </summary>
        /// <param name="command">Command which be issued to run cmdlet</param>
        /// <param name="parameters">Parameters to be used to run cmdlet</param>
        public static void DeleteBasic(Command command, ECParameters parameters)
        {
            AddConfirm(command, parameters);
        }

        /// <summary>
        /// Get all activity which create "UM" when operation type are create and update user.
        /// </summary>
        /// <param name="isPostCreate">Identify current operation type is create or update. Because, the all activites in create and update is differnet</param>
        /// <returns>Enable UM activity</returns>
        internal static IEnumerable<ECActivity> GetUpdateEnableUMMailboxActivities(bool isPostCreate = false)
        {
            ECActivity aEnableUMRequest = new ECActivity();
            ECCmdletActivity caEnableUMRequest = new ECCmdletActivity("Enable-UMMailbox");
            caEnableUMRequest.Name = "UMMailbox";            

            if (isPostCreate)
            {
                caEnableUMRequest.UseParentId = true;
            }

            // IsNotMatch returning true skips the activity. Enable-UMMailbox runs only when
            // UMEnabled is "true" in any case.
            aEnableUMRequest.IsNotMatch = parameters =>
            {
                if (parameters.ContainsKey("UMEnabled") && string.Compare(parameters["UMEnabled"].ToString(), "true", true) == 0)
                {
                    return false;
                }

                return true;
            };

            caEnableUMRequest.Delegate_IsInvalidParameter = IsInvalidCreateParameters;
            caEnableUMRequest.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };

            aEnableUMRequest.Add(caEnableUMRequest);
            yield return aEnableUMRequest;

            // On a post-create pass the object is new, so only the enable step is built, with no
            // disable step.
            if (!isPostCreate)
            {
                ECActivity aDisableRequest = new ECActivity();
                ECCmdletActivity caDisableUMRequest = new ECCmdletActivity("Disable-UMMailbox");
                caDisableUMRequest.Name = "UMMailbox";

                aDisableRequest.IsNotMatch = parameters =>
                {
                    // Disable runs only for UMEnabled "false", lower-cased. Any other value, or a
                    // missing key, runs neither enable nor disable.
                    if (parameters.ContainsKey("UMEnabled") && parameters["UMEnabled"].ToString().ToLower() == "false")
                    {
                        return false;
                    }

                    return true;
                };

                // Disable-UMMailbox receives Identity alone. Every other parameter is treated as
                // invalid and dropped.
                caDisableUMRequest.Delegate_IsInvalidParameter = (name, inputContext, classContext, activityName) => { return string.Compare(name, "Identity", true) != 0; };
                caDisableUMRequest.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };

                aDisableRequest.Add(caDisableUMRequest);
                yield return aDisableRequest;
            }
        }

        /// <summary>
        /// Get all activity which create "Mail-Move" when operation type are create and update user.
        /// </summary>
        /// <param name="isPostCreate">Identify current operation type is create or update. Because, the all activites in create and update is differnet</param>
        /// <returns>Move request activities</returns>
        internal static IEnumerable<ECActivity> GetEnableMoveRequestMailboxActivity(bool isPostCreate = false)
        {
            ECActivity aEnableMoveRequest = new ECActivity();
            // Operation is set to Create so that the pre-validation checks attributes for this
            // step against the Create schema, not the Set schema.
            aEnableMoveRequest.Operation = OperationType.Create;
            ECCmdletActivity caEnableMoveRequest = new ECCmdletActivity("New-MoveRequest");
            caEnableMoveRequest.Name = "MoveRequest";

            aEnableMoveRequest.IsNotMatch = parameters =>
            {
                if (parameters.ContainsKey("MoveRequestEnabled") && string.Compare(parameters["MoveRequestEnabled"].ToString(), "true", true) == 0)
                {
                    return false;
                }

                return true;
            };

            caEnableMoveRequest.Delegate_IsInvalidParameter = IsInvalidCreateParameters;
            caEnableMoveRequest.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };

            aEnableMoveRequest.Add(caEnableMoveRequest);
            yield return aEnableMoveRequest;

            if (!isPostCreate)
            {
                ECActivity aSetMoveRequest = new ECActivity();
                ECCmdletActivity caSetMoveRequest = new ECCmdletActivity("Set-MoveRequest");
                caSetMoveRequest.Name = "MoveRequest";

                // IsNotMatch always returns true, so Set-MoveRequest is built and yielded but
                // never runs.
                aSetMoveRequest.IsNotMatch = parameters =>
                {
                    return true;
                };

                caSetMoveRequest.Delegate_IsInvalidParameter = IsInvalidUpdateParameters;
                caSetMoveRequest.Delegate_PreExecute = (command, context) =>
                                                           {
                                                               AddConfirm(command, context);
                                                           };

                aSetMoveRequest.Add(caSetMoveRequest);
                yield return aSetMoveRequest;

                ECActivity aDisableMoveRequest = new ECActivity();
                ECCmdletActivity cmdDisableActivity = new ECCmdletActivity("Remove-MoveRequest");
                cmdDisableActivity.Name = "MoveRequest";
                aDisableMoveRequest.IsNotMatch = parameters =>
                {
                    // Remove-MoveRequest runs only when MoveRequestEnabled is "false", compared
                    // ignoring case.
                    if (parameters.ContainsKey("MoveRequestEnabled") && string.Compare(parameters["MoveRequestEnabled"].ToString(), "false", true) == 0)
                    {
                        return false;
                    }

                    return true;
                };

                // Remove-MoveRequest receives only Identity.
                cmdDisableActivity.Delegate_IsInvalidParameter = (name, inputContext, classContext, activityName) => { return string.Compare(name, "Identity", true) != 0; };
                cmdDisableActivity.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };

                aDisableMoveRequest.Add(cmdDisableActivity);
                yield return aDisableMoveRequest;
            }
        }

        /// <summary>
        /// Get all archive activity which create "Enable-Mailbox" when operation type are create and update user.
        /// </summary>
        /// <param name="isPostCreate">Identify current operation type is create or update. Because, the all activites in create and update is differnet</param>
        /// <returns>Enable Archive activity</returns>
        internal static IEnumerable<ECActivity> GetUpdateEnableArchiveMailboxActivities(bool isPostCreate = false)
        {
            ECActivity aEnableUMRequest = new ECActivity();
            ECCmdletActivity caEnableUMRequest = new ECCmdletActivity("Enable-Mailbox");
            caEnableUMRequest.Name = "Archive";
            caEnableUMRequest.Id = "EnableArchive";

            aEnableUMRequest.IsNotMatch = parameters =>
            {
                if (parameters.ContainsKey("Archive") && string.Compare(parameters["Archive"].ToString(), "true", true) == 0)
                {
                    return false;
                }

                return true;
            };

            // Enable-Mailbox for the archive receives only Identity and the archive parameters
            // listed here. Everything else is dropped so that mailbox attributes are not resent.
            caEnableUMRequest.Delegate_IsInvalidParameter = (name, inputContext, classContext, activityName) =>
            {
                bool result = false;
                result |= string.Compare(name, "Identity", true) == 0;
                result |= string.Compare(name, "Archive", true) == 0;
                result |= string.Compare(name, "RemoteArchive", true) == 0;
                result |= string.Compare(name, "ArchiveDatabase", true) == 0;
                result |= string.Compare(name, "ArchiveDomain", true) == 0;
                result |= string.Compare(name, "ArchiveName", true) == 0;

                return !result;
            };

            caEnableUMRequest.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };

            aEnableUMRequest.Add(caEnableUMRequest);
            yield return aEnableUMRequest;

            if (!isPostCreate)
            {
                ECActivity aDisableRequest = new ECActivity();
                ECCmdletActivity caDisableUMRequest = new ECCmdletActivity("Disable-Mailbox");
                caDisableUMRequest.Name = "Archive";
                caDisableUMRequest.Id = "DisableArchive";

                aDisableRequest.IsNotMatch = parameters =>
                {
                    // Disable runs only for Archive "false"; a missing key runs neither step.
                    if (parameters.ContainsKey("Archive") && parameters["Archive"].ToString().ToLower() == "false")
                    {
                        return false;
                    }

                    return true;
                };

                // Disable-Mailbox receives only Identity, Archive and RemoteArchive.
                caDisableUMRequest.Delegate_IsInvalidParameter = (name, inputContext, classContext, activityName) =>
                {
                    bool result = false;
                    result |= string.Compare(name, "Identity", true) == 0;
                    result |= string.Compare(name, "Archive", true) == 0;
                    result |= string.Compare(name, "RemoteArchive", true) == 0;
                    return !result;
                };

                caDisableUMRequest.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };

                aDisableRequest.Add(caDisableUMRequest);
                yield return aDisableRequest;
            }
        }

        /// <summary>
        /// Move user mailbox activity. For move user maibox from one database to another one. 
        /// </summary>
        /// <returns>Move mailbox to activity.</returns>
        internal static IEnumerable<ECActivity> GetMoveMailboxActivities()
        {
            ECActivity aGetMoveRequest = new ECActivity();
            ECCmdletActivity caGetMoveRequest = new ECCmdletActivity("Get-MoveRequest");
            caGetMoveRequest.Name = "MoveRequest";
            aGetMoveRequest.IsNotMatch = parameters =>
            {
                // All three move steps run only when MoveMailboxTo is in the input.
                return !parameters.ContainsKey("MoveMailboxTo");
            };

            // Get-MoveRequest receives only Identity.
            caGetMoveRequest.Delegate_IsInvalidParameter = (name, inputContext, classContext, activityName) => { return string.Compare(name, "Identity", true) != 0; };

            aGetMoveRequest.Add(caGetMoveRequest);
            // A mailbox with no move request makes Get-MoveRequest fail. SkipError lets the
            // workflow continue to the remove and create steps.
            aGetMoveRequest.SkipError = true;
            yield return aGetMoveRequest;

            ECActivity aRemoveMoveRequest = new ECActivity();
            ECCmdletActivity caRemoveMoveRequest = new ECCmdletActivity("Remove-MoveRequest");
            caRemoveMoveRequest.Name = "MoveRequest";
            aRemoveMoveRequest.Add(caRemoveMoveRequest);
            aRemoveMoveRequest.IsNotMatch = parameters =>
                                                {
                                                    if (!parameters.ContainsKey("MoveMailboxTo"))
                                                    {
                                                        return true;
                                                    }

                                                    // This reads the output recorded under the
                                                    // "Get-MoveRequest" key. That output comes from the
                                                    // activity yielded just before this one, so the
                                                    // yield order of the three move activities must be
                                                    // kept.
                                                    ECOutputContext outputContext = parameters.WorkflowOutput["Get-MoveRequest"] as ECOutputContext;
                                                    if (outputContext == null || outputContext.OutputValue == null || outputContext.OutputValue.Count == 0)
                                                    {
                                                        return true;
                                                    }

                                                    // Only the first Get-MoveRequest result is
                                                    // inspected. Its Status decides whether the old
                                                    // request is removed before the new one is created.
                                                    PSPropertyInfo target = outputContext.OutputValue[0].Properties["Status"];
                                                    if (target == null || target.Value == null)
                                                    {
                                                        return true;
                                                    }

                                                    string status = target.Value.ToString();
                                                    // The old move request is removed only when it has
                                                    // reached Completed or Failed. Any other status, or
                                                    // no Get-MoveRequest output at all, skips removal.
                                                    if (string.Compare(status, "Completed", true) == 0 || string.Compare(status, "Failed", true) == 0)
                                                    {
                                                        return false;
                                                    }

                                                    return true;
                                                };

            aRemoveMoveRequest[0].Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };

            aRemoveMoveRequest[0].Delegate_IsInvalidParameter = (name, inputContext, classContext, activityName) => { return string.Compare(name, "Identity", true) != 0; };
            yield return aRemoveMoveRequest;

            ECActivity aNewMoveRequests = new ECActivity();
            aNewMoveRequests.IsNotMatch = parameters =>
            {
                return !parameters.ContainsKey("MoveMailboxTo");
            };
            ECCmdletActivity caMoveRequest = new ECCmdletActivity("New-MoveRequest");
            caMoveRequest.Name = "MoveRequest";
            caMoveRequest.Delegate_PreExecute = (command, parameters) =>
            {
                // MoveMailboxTo may arrive as a string or as a list. For a list, only element 0
                // becomes TargetDatabase; for example ["DB02","DB03"] gives "DB02". A null or
                // empty value, or a list whose first element is not a string, leaves sValue null
                // or empty.
                object tyargetDatabase = parameters["MoveMailboxTo"];
                string sValue = tyargetDatabase as string;
                if (string.IsNullOrEmpty(sValue))
                {
                    IList iValue = tyargetDatabase as IList;
                    if (iValue != null)
                    {
                        sValue = iValue[0] as string;
                    }
                }

                command.Parameters.Add("TargetDatabase", sValue);
                AddConfirm(command, parameters);
            };

            // MoveMailboxTo is not a cmdlet parameter, so it is kept off the command and re-added
            // above as TargetDatabase.
            caMoveRequest.Delegate_IsInvalidParameter = (name, inputContext, classContext, activityName) => { return string.Compare(name, "MoveMailboxTo", true) == 0; };

            aNewMoveRequests.Add(caMoveRequest);
            yield return aNewMoveRequests;
        }

        /// <summary>
        /// Get Move mailbox activity for exchange 2007.
        /// </summary>
        internal static ECActivity GetMoveMailboxActivity2007()
        {
            ECActivity activity = new ECActivity();
            activity.IsNotMatch = parameters =>
            {
                return !parameters.ContainsKey("MoveMailboxTo");
            };

            ECCmdletActivity cmd = new ECCmdletActivity("Move-Mailbox");
            cmd.Delegate_PreExecute = (command, parameters) =>
            {
                // This takes the same string-or-list handling as the New-MoveRequest step: a list
                // contributes only its first element as TargetDatabase.
                object tyargetDatabase = parameters["MoveMailboxTo"];
                string sValue = tyargetDatabase as string;
                if (string.IsNullOrEmpty(sValue))
                {
                    IList iValue = tyargetDatabase as IList;
                    if (iValue != null)
                    {
                        sValue = iValue[0] as string;
                    }
                }

                command.Parameters.Add("TargetDatabase", sValue);
                AddConfirm(command, parameters);
            };

            // MoveMailboxTo is excluded from the bound parameters because it is passed on as
            // TargetDatabase instead.
            cmd.Delegate_IsInvalidParameter = (name, inputContext, classContext, activityName) => { return string.Compare(name, "MoveMailboxTo", true) == 0; };

            activity.Add(cmd);
            return activity;
        }

        /// <summary>
        /// Get update activity which used to update user attribytes same to exchange cmdlet's attribute after create new mailbox
        /// </summary>
        /// <param name="version">To control paramter by different exchange</param>
        /// <returns>Post create update mailbox activity</returns>
        internal static ECActivity GetPostCreateUpdateMailboxActivity(ExchangeVersion version)
        {
            ECActivity activity = new ECActivity();
            ECCmdletActivity cmd = new ECCmdletActivity("Set-Mailbox");
            cmd.Delegate_IsInvalidParameter = IsInvalidrUpdatePostCreateMailboxParameters;

            cmd.Delegate_PreExecute = (command, context) =>
            {
                MailboxBasic(command, context);
                // Force is not added on Exchange 2007. Password is converted to a SecureString
                // only on Exchange 2013.
                if (version != ExchangeVersion.Exchange_2007)
                {
                    AddForce(command, context);
                }

                if (version == ExchangeVersion.Exchange_2013)
                {
                    AddPassword(command, context);
                }
            };

            // UseParentId makes this Set-Mailbox target the mailbox just created.
            // IgnoreEmptyActivity covers the case where no parameter survives the filter.
            cmd.UseParentId = true;
            activity.IgnoreEmptyActivity = true;
            activity.Add(cmd);
            return activity;
        }

        /// <summary>
        /// Exclude mailbox parameter when PW=/=RTD
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="inputContext">Input value set.</param>
        /// <returns>Exclude or not.</returns>
        private static bool IsExcludeMailboxParameterInCreate(string parameterName, ECInputContext inputContext, ECClassContext classContext)
        {
            MailboxValidateEntry entry = null;
            // An Exchange version without a validate entry excludes every parameter.
            switch (classContext.Version)
            {
                case ExchangeVersion.Exchange_2007:
                    entry = MailboxValidateHelpers.Mailbox2007ValidateEntry;
                    break;
                case ExchangeVersion.Exchange_2010:
                    entry = MailboxValidateHelpers.Mailbox2010ValidateEntry;
                    break;
                case ExchangeVersion.Exchange_2013:
                    entry = MailboxValidateHelpers.Mailbox2013ValidateEntry;
                    break;
                default:
                    return true;

            }            

            // An explicit RecipientTypeDetails picks the allow-list for that type. UserMailbox and
            // unlisted types exclude nothing. When RecipientTypeDetails is absent but
            // LinkedDomainController is given, the linked-mailbox list applies.
            if (inputContext.ContainsKey("RecipientTypeDetails"))
            {
                switch (inputContext["RecipientTypeDetails"].ToString())
                {
                    case "UserMailbox":
                        break;
                    case "LinkedMailbox":
                        if (!entry.LinkedMailboxList.Contains(parameterName))
                            return true;
                        break;
                    case "SharedMailbox":
                        if (!entry.SharedMailboxList.Contains(parameterName))
                            return true;
                        break;
                    case "RoomMailbox":
                        if (!entry.RoomMailboxList.Contains(parameterName))
                            return true;
                        break;
                    case "EquipmentMailbox":
                        if (!entry.EquipmentMailboxList.Contains(parameterName))
                            return true;
                        break;
                    case "DiscoveryMailbox":
                        if (!entry.DiscoveryMailboxList.Contains(parameterName))
                            return true;
                        break;
                }
            }
            else if (inputContext.ContainsKey("LinkedDomainController"))
            {
                if (!entry.LinkedMailboxList.Contains(parameterName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check parameter in create context are match or not.
        /// This function is used for create mailbox.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="inputContext">Input value set.</param>
        internal static bool IsInvalidCreateMailboxParameters(string parameterName, ECInputContext inputContext, ECClassContext classContext, string activityName)
        {

            // The type-based exclusion runs first. An excluded parameter is invalid even if the
            // schema allows it.
            if (IsExcludeMailboxParameterInCreate(parameterName, inputContext, classContext))
            {
                return true;
            }

            // A parameter is valid only if its attribute validates against the input and the
            // schema lists it for Create under this activity. Failing either one drops it.
            if (ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).GetAttribute(parameterName).Validate(parameterName, inputContext) &&
                 ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).isAttributeExists(OperationType.Create, parameterName, activityName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check parameter in create context are match or not.
        /// This function is used for create user.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="inputContext">Input value set.</param>
        internal static bool IsInvalidCreateParameters(string parameterName, ECInputContext inputContext, ECClassContext classContext, string activityName)
        {
            if (ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).GetAttribute(parameterName).Validate(parameterName, inputContext) &&
                ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).isAttributeExists(OperationType.Create, parameterName, activityName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check parameter in update context are match or not.
        /// This function is used for update user.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="inputContext">Input value set.</param>
        internal static bool IsInvalidUpdateParameters(string parameterName, ECInputContext inputContext, ECClassContext classContext, string activityName)
        {
            // This is the same rule as for create, but checked against Set.
            if (ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).GetAttribute(parameterName).Validate(parameterName, inputContext) &&
                ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).isAttributeExists(OperationType.Set, parameterName, activityName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check Um mailbox's parameter in update context are match or not.
        /// This function is only for set-um mailbox operation
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="umEnabled">Mailbox indentity value.</param>
        private static void CheckUMMailboxParameter(string parameterName, bool? umEnabled)
        {
            // Extensions, PilotNumber and SIPResourceIdentifier require UMEnabled to be explicitly
            // true. A missing or false value throws instead of silently dropping them.
            if (parameterName == "Extensions" || parameterName == "PilotNumber" || parameterName == "SIPResourceIdentifier")
            {
                if (!umEnabled.HasValue || !umEnabled.Value)
                {
                    throw new Exception(string.Format("Parameter {0} not valid in this context", parameterName));
                }
            }
        }

        /// <summary>
        /// Exclude um mailbox paremeter in PW=/=RTD.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="inputContext">Input value set.</param>
        /// <returns>Match or not.</returns>
        internal static bool IsInvalidParameterUpdateUmMailboxParameters(string parameterName, ECInputContext inputContext, ECClassContext classContext, string activityName)
        {
            bool? umEnabled = null;
            if (inputContext.ContainsKey("UMEnabled"))
            {
                // bool.Parse throws on anything other than "true" or "false", ignoring case.
                umEnabled = bool.Parse(inputContext["UMEnabled"].ToString());
            }

            // call function to check parameter need um enabled.
            CheckUMMailboxParameter(parameterName, umEnabled);

            // UM-specific parameters are always kept off this cmdlet, even after the check above
            // passes.
            if (parameterName == "UMEnabled"
                || parameterName == "UMMailboxPolicy"
                || parameterName == "Extensions"
                || parameterName == "PilotNumber"
                || parameterName == "SIPResourceIdentifier")
            {
                return true;
            }

            // Unlike the other checks, this one skips attribute validation and consults only the
            // Set schema.
            if (ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).isAttributeExists(OperationType.Set, parameterName, activityName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check parameter in update post create context are match or not.
        /// This function is used for update mailbox.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="inputContext">Input value set.</param>
        internal static bool IsInvalidrUpdatePostCreateMailboxParameters(string parameterName, ECInputContext inputContext, ECClassContext classContext, string activityName)
        {
            if (ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).GetAttribute(parameterName).Validate(parameterName, inputContext))
            {
                // Post-create Set-Mailbox carries only settable attributes. Those not valid on
                // create pass straight through, while create attributes pass only if the
                // type-based exclusion removed them from the create call.
                SchemaAttribute attribute = ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).GetIfAttributeSupportSet(parameterName, activityName);
                if (attribute == null)
                {
                    return true;
                }

                if (!attribute.IsCreate)
                {
                    return false;
                }

                if (IsExcludeMailboxParameterInCreate(parameterName, inputContext, classContext))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check parameter in update post create context are match or not.
        /// This function is used for update user.
        /// </summary>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="inputContext">Input value set.</param>
        internal static bool IsInvalidUpdatePostCreateParameters(string parameterName, ECInputContext inputContext, ECClassContext classContext, string activityName)
        {
            // Only attributes that are settable but not creatable are sent after create, so
            // nothing the create call already set is sent again.
            if (ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).GetAttribute(parameterName).Validate(parameterName, inputContext) &&
                ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).isAttributeOnlySetNotCreateExists(parameterName, activityName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check schema class is support parameter when exporting.
        /// </summary>
        /// <param name="activitname">Activity name</param>
        /// <param name="classContext">Class context</param>
        /// <param name="attributesToLoad">Attribute to load</param>
        /// <returns>Support or not support</returns>
        internal static bool IsActivitySuppotParametersForExport(string activitname, ECClassContext classContext, QcAttributeNameCollection attributesToLoad)
        {
            bool result = false;

            // True as soon as any requested attribute is mapped to this activity. Attribute names
            // are compared ignoring case, while the activity-name check uses Contains. An empty
            // list returns false.
            foreach (string attribute in attributesToLoad)
            {
                if (ECSchema.GetSchemaClass(classContext.ObjectType, classContext.Version).Attributes.Any(x => string.Compare(x.Name, attribute, true) == 0 && x.ActivityName.Contains(activitname)))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Remove cmdlet parameter.
        /// </summary>
        /// <param name="command">Command which is issued to run by powershell.</param>
        /// <param name="parameterName">command parameter name.</param>
        internal static void RemoveParater(Command command, string parameterName)
        {
            // Matching is case-insensitive, and only the first matching parameter is removed; any
            // further parameters with the same name stay on the command.
            if (command.Parameters.Any(x => x.Name.ToLower() == parameterName.ToLower()))
            {
                command.Parameters.Remove(command.Parameters.Where(x => x.Name.ToLower() == parameterName.ToLower()).ToList()[0]);
            }
        }

        /// <summary>
        /// Get Update's load activity for powershell-ec.
        /// </summary>
        /// <param name="cmdletName">Cmdlet name.</param>
        /// <returns>Activity.</returns>
        internal static ECActivity GetUpdateActivity(string cmdletName, string activityname, bool isPostCreate = false)
        {
            ECActivity activity = new ECActivity();
            ECCmdletActivity cmd = new ECCmdletActivity(cmdletName);
            cmd.Delegate_IsInvalidParameter = IsInvalidUpdateParameters;
            cmd.Name = activityname;

            if (isPostCreate)
            {
                cmd.UseParentId = true;
            }

            // IgnoreEmptyActivity lets the workflow skip this update when the filter leaves no
            // parameters.
            activity.IgnoreEmptyActivity = true;
            activity.Add(cmd);
            cmd.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };
            return activity;
        }

        /// <summary>
        /// Get Update's load activity for powershell-ec to update user to um mail box activity.
        /// </summary>
        /// <param name="cmdletName">Cmdlet name.</param>
        /// <returns>Activity.</returns>
        internal static ECActivity GetUpdateUmMailBoxActivity(string cmdletName, string activityname, bool isPostCreate = false)
        {
            ECActivity activity = new ECActivity();
            ECCmdletActivity cmd = new ECCmdletActivity(cmdletName);
            cmd.Delegate_IsInvalidParameter = IsInvalidParameterUpdateUmMailboxParameters;
            cmd.Name = activityname;

            if (isPostCreate)
            {
                cmd.UseParentId = true;
            }

            activity.IgnoreEmptyActivity = true;
            activity.Add(cmd);
            cmd.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };
            return activity;
        }

        /// <summary>
        /// Get Update's load activity for powershell-ec used for distribution group member attributes.
        /// </summary>
        /// <returns>Activity.</returns>
        internal static ECActivity GetSetDistributionGroupMemberActivity()
        {
            ECActivity activity = new ECActivity();
            ECCmdletActivity cmd = new ECCmdletActivity("Update-DistributionGroupMember");
            cmd.Delegate_IsInvalidParameter = IsInvalidUpdateParameters;
            cmd.Name = "DistributionGroupMember";
            activity.IgnoreEmptyActivity = true;
            activity.Add(cmd);
            cmd.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };
            return activity;
        }

        /// <summary>
        /// Get Update's load activity for powershell-ec after create operation used for distribution group member attributes.
        /// </summary>
        /// <returns>Activity.</returns>
        internal static ECActivity GetPostCreateSetDistributionGroupMemberActivity()
        {
            ECActivity activity = new ECActivity();
            ECCmdletActivity cmd = new ECCmdletActivity("Update-DistributionGroupMember");
            cmd.Delegate_IsInvalidParameter = IsInvalidUpdateParameters;
            cmd.Name = "DistributionGroupMember";
            // The member update targets the group just created.
            cmd.UseParentId = true;
            activity.IgnoreEmptyActivity = true;
            activity.Add(cmd);
            cmd.Delegate_PreExecute = (command, context) => { AddConfirm(command, context); };
            return activity;
        }

        /// <summary>
        /// Get activity which run cmdlet directly.
        /// </summary>
        /// <param name="activityName">Activity and cmdlet name.</param>
        /// <returns>Activity.</returns>
        internal static ECActivity GetCustomActivity(string activityName)
        {
            ECActivity activity = new ECActivity();
            // A custom activity runs the cmdlet named by the activity name, and no parameter
            // filter or pre-execute step is attached.
            activity.IsCustomActivity = true;
            ECCmdletActivity cmd = new ECCmdletActivity(activityName);
            cmd.Name = activityName;
            activity.Add(cmd);
            return activity;
        }

        /// <summary>
        /// Get activity which run cmdlet with "Get-" name.
        /// </summary>
        /// <param name="cmdletName">The name to be run as cmdlet.</param>
        /// <param name="activityname">Cmdlet name same as cmdlet name.</param>
        /// <param name="withoutIndentity">Whether the identity is null.</param>
        /// <param name="skipError">Whether skip error.</param>
        /// <returns>Activity.</returns>
        internal static ECActivity GetImportActivity(string cmdletName, string activityname, bool withoutIndentity = false, bool skipError = false)
        {
            ECActivity activity = new ECActivity();
            activity.SkipError = skipError;
            activity.IsGetWithoutIdentity = withoutIndentity;
            ECCmdletActivity cmd = new ECCmdletActivity(cmdletName);
            // Import cmdlets accept every parameter without checking the schema.
            cmd.Delegate_IsInvalidParameter = (parameterName, inputContext, classContext, activityName2) =>
            {
                return false;
            };

            cmd.Name = activityname;
            // ResultSize is added only for unfiltered gets. A get by identity returns a single
            // object.
            if (withoutIndentity)
            {
                cmd.Delegate_PreExecute = (command, context) => { AddResultSize(command, context); };
            }

            activity.Add(cmd);
            return activity;
        }

        /// <summary>
        /// Get activity which run cmdlet with "Get-MailboxPermission" name.
        /// </summary>
        /// <param name="cmdletName">The name to be run as cmdlet.</param>
        /// <param name="activityname">Cmdlet name same as cmdlet name.</param>
        /// <returns>Activity.</returns>
        internal static ECActivity GetImportMailboxPermissionActivity(string cmdletName, string activityname, ExchangeVersion version)
        {
            ECActivity activity = new ECActivity();
            activity.OnlyImportVirtualCompositeAttribute = true;
            ECCmdletActivity cmd = new ECCmdletActivity(cmdletName);
            cmd.Delegate_IsInvalidParameter = (parameterName, inputContext, classContext, activityName2) =>
            {
                return false;
            };

            cmd.Name = activityname;
            cmd.Delegate_PreExecute = (command, context) =>
                                          {
                                              // ResultSize is added on every version except
                                              // Exchange 2007.
                                              if (version != ExchangeVersion.Exchange_2007)
                                              {
                                                  AddResultSize(command, context);                                                  
                                              }
                                          };
            // Permission results are turned into composite attributes for the given version.
            // OnlyImportVirtualCompositeAttribute limits the import to those attributes.
            activity.Delegate_PostExecute = (obj, output, input) => { return PermissionHelper.GetMailboxPermissionAttributes(obj, output, input, version); };
            activity.Add(cmd);
            return activity;
        }

        /// <summary>
        /// Get activity which run cmdlet with -um "Get-" name.
        /// </summary>
        /// <param name="cmdletName">The name to be run as cmdlet.</param>
        /// <param name="activityname">Cmdlet name same as cmdlet name.</param>
        /// <param name="withoutIndentity">Whether the identity is null.</param>
        /// <param name="skipError">Whether skip error.</param>
        /// <returns>Activity.</returns>
        internal static ECActivity GetImportUMPinActivity(string cmdletName, string activityname, bool withoutIndentity = false, bool skipError = false)
        {
            ECActivity activity = new ECActivity();
            activity.IsGetWithoutIdentity = withoutIndentity;
            activity.SkipError = skipError;
            activity.EqualsObject = (ex1, ex2) =>
            {
                // A UM PIN result is matched to a user by comparing UserPrincipalName with UserID,
                // as strings with case significant.
                return ex1.Properties["UserPrincipalName"].ToString() == ex2.Properties["UserID"].ToString();
            };

            ECCmdletActivity cmd = new ECCmdletActivity(cmdletName);
            cmd.Delegate_IsInvalidParameter = (parameterName, inputContext, classContext, activityName2) =>
            {
                return false;
            };

            cmd.Name = activityname;
            if (withoutIndentity)
            {
                cmd.Delegate_PreExecute = (command, context) => { AddResultSize(command, context); };
            }

            activity.Add(cmd);
            return activity;
        }

        /// <summary>
        /// Get activity which run cmdlet with "Get-DistributionGroupMember" name.
        /// </summary>
        /// <returns>Activity.</returns>
        internal static ECActivity GetDistributionGroupMembersActivity()
        {
            ECActivity activity = new ECActivity();
            ECCmdletActivity cmd = new ECCmdletActivity("Get-DistributionGroupMember");
            cmd.Delegate_IsInvalidParameter = (parameterName, inputContext, classContext, activityName2) =>
            {
                return false;
            };

            cmd.Name = "DistributionGroupMember";
            cmd.Delegate_PreExecute = (command, context) => { AddResultSize(command, context); };
            activity.Add(cmd);
            // Member results are collected from each member's Identity into a composite Members
            // attribute on the group.
            activity.TargetImportAttribute = "Identity";
            activity.SourceImportAttribute = "Members";
            return activity;
        }

        #endregion

        #region Validate Parameters

        /// <summary>
        /// Validate create parameters.
        /// </summary>
        /// <param name="workflow">Current work flow.</param>
        /// <param name="attrs">Current parameters list.</param>
        internal static void ValidateCreateParameters(ECWorkflow workflow, QcAttributeCollection attrs)
        {
            foreach (QcAttribute attribute in attrs)
            {
                bool isExsitsForCreate = false;
                bool isExsitsForSet = false;
                // An attribute is accepted if any cmdlet in the workflow supports it for either
                // Create or Set. It throws only when none does.
                foreach (ECActivity activity in workflow)
                {
                    foreach (ECCmdletActivity cmd in activity)
                    {
                        isExsitsForCreate = ECSchema.GetSchemaClass(workflow.Context.ObjectType, workflow.Context.Version).isAttributeExists(OperationType.Create, attribute.Name, cmd.Name);
                        isExsitsForSet = ECSchema.GetSchemaClass(workflow.Context.ObjectType, workflow.Context.Version).isAttributeExists(OperationType.Set, attribute.Name, cmd.Name);
                        if (isExsitsForCreate || isExsitsForSet)
                        {
                            break;
                        }
                    }

                    if (isExsitsForCreate || isExsitsForSet)
                    {
                        break;
                    }
                }

                if (!isExsitsForCreate && !isExsitsForSet)
                {
                    throw new Exception(string.Format(Resources.ExchangeExeption_AttributesNotSupport, attribute.Name, Resources.CreateOperationName));
                }
            }
        }

        /// <summary>
        /// Validate update parameters.
        /// </summary>
        /// <param name="workflow">Current work flow.</param>
        /// <param name="attrs">Current parameters list.</param>
        internal static void PreValidateSetParameters(ECWorkflow workflow, QcAttributeModificationCollection attrs)
        {
            foreach (QcAttributeModification attribute in attrs)
            {
                bool isExsits = false;
                foreach (ECActivity activity in workflow)
                {
                    foreach (ECCmdletActivity cmd in activity)
                    {
                        // Activities left at Default are checked as Set; others, such as
                        // New-MoveRequest, are checked under their own operation.
                        OperationType type = activity.Operation == OperationType.None ? OperationType.Set : activity.Operation;
                        isExsits = ECSchema.GetSchemaClass(workflow.Context.ObjectType, workflow.Context.Version).isAttributeExists(type, attribute.Name, cmd.Name);
                        if (isExsits)
                        {
                            break;
                        }
                    }

                    if (isExsits)
                    {
                        break;
                    }
                }

                if (!isExsits)
                {
                    throw new Exception(string.Format(Resources.ExchangeExeption_AttributesNotSupport, attribute.Name, Resources.UpdateOperationName));
                }
            }
        }

        /// <summary>
        /// Add param when contenxt are based on E15.
        /// </summary>
        /// <param name="command">Command which is issued to run by powershell.</param>
        /// <param name="context">Current input parameters.</param>
        public static void AddIncludePreExchange2013(Command command, ECInputContext context)
        {
            // Added only on the latest Exchange connection, and only if the caller did not set the
            // parameter.
            if (context.ExchangeConnection.IsLatestExchangeVersion && !context.ContainsKey("IncludePreExchange2013"))
            {
                command.Parameters.Add("IncludePreExchange2013", true);
            }
        }
        #endregion
    }
}
