/*
 * Creates a user object in two committed phases and deletes it again if the second phase fails.
 * CreateObject first sets aside six special attributes. It then writes the remaining attributes
 * and the password, and the first commit creates the entry. Next it writes the password-policy and
 * account-state values, commits again, sets the change-password right and builds the returned
 * SystemEntry. Every directory call goes through the injected ICreationStrategyNativeOperations.
 */
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Text;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectCreationStrategies;
using IObjectCreationStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies.IObjectCreationStrategy;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    internal class AdamUserCreationStrategy : IObjectCreationStrategy
    {
        readonly ICreationStrategyNativeOperations nativeOperations;

        public AdamUserCreationStrategy(ICreationStrategyNativeOperations nativeOperations)
        {
            this.nativeOperations = nativeOperations;
        }

        static readonly Logger log = LogManager.GetCurrentClassLogger();

        public virtual SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad)
        {
            // Any of these six lookups may yield null, and every later use checks for that before
            // writing.
            QcAttribute passwordAttribute = attributes[AttributeNames.newPassword];
            QcAttribute changePasswordAtNextLogonAttribute = attributes[AttributeNames.changePasswordAtNextLogon];
            QcAttribute cannotChangePasswordAttribute = attributes[AttributeNames.cannotChangePassword];
            QcAttribute userDontExpirePasswordAttribute = attributes[AttributeNames.msDSUserDontExpirePassword];
            QcAttribute userAccountDisabled = attributes[AttributeNames.msDSUserAccountDisabled];
            QcAttribute pwdLastSetAttribute = attributes[AttributeNames.pwdLastSet];

            using (DirectoryEntry dirEntry = nativeOperations.CreateDirectoryObject(bindingInfo, parentPath, name, namingAttribute, objectType))
            {
                foreach (var attr in attributes)
                {
                    // Reference comparison skips exactly the instances fetched above, so no
                    // special value is written under its own name in this first pass.
                    if (ReferenceEquals(attr, passwordAttribute) ||
                        ReferenceEquals(attr, changePasswordAtNextLogonAttribute) ||
                        ReferenceEquals(attr, cannotChangePasswordAttribute) ||
                        ReferenceEquals(attr, userDontExpirePasswordAttribute) ||
                        ReferenceEquals(attr, userAccountDisabled) ||
                        ReferenceEquals(attr, pwdLastSetAttribute))
                        continue;

                    nativeOperations.SetPropertyValues(dirEntry, attr.Name, attr.Values);
                }

                // The password is sent in the same commit that creates the object, as the UTF-8
                // bytes of its string value.
                if (passwordAttribute != null)
                    nativeOperations.SetPropertyValue(dirEntry, AttributeNames.userPassword, Encoding.UTF8.GetBytes(passwordAttribute.GetStringValue()));

                try
                {
                    nativeOperations.CommitChanges(dirEntry);
                }
                catch (COMException comException)
                {
                    // Only this one COM error code is turned into ObjectAlreadyExistException,
                    // which carries the name. Any other COMException is rethrown unchanged, and
                    // this try block has no DeleteTree step.
                    if (comException.ErrorCode == -2147019886)
                        throw new ObjectAlreadyExistException(name, comException);
                    throw;
                }

                try
                {
                    // An explicit pwdLastSet wins. Otherwise a true changePasswordAtNextLogon
                    // writes 0. For example, pwdLastSet absent with changePasswordAtNextLogon true
                    // gives pwdLastSet 0, while changePasswordAtNextLogon false writes nothing.
                    if (pwdLastSetAttribute != null)
                        nativeOperations.SetPropertyValue(dirEntry, pwdLastSetAttribute.Name, pwdLastSetAttribute.GetIntegerValue());
                    else if (changePasswordAtNextLogonAttribute != null && changePasswordAtNextLogonAttribute.GetBooleanValue())
                        nativeOperations.SetPropertyValue(dirEntry, AttributeNames.pwdLastSet, 0);

                    if (userDontExpirePasswordAttribute != null)
                        nativeOperations.SetPropertyValue(dirEntry, userDontExpirePasswordAttribute.Name, userDontExpirePasswordAttribute.GetBooleanValue());

                    if (userAccountDisabled != null)
                        nativeOperations.SetPropertyValue(dirEntry, userAccountDisabled.Name, userAccountDisabled.GetBooleanValue());

                    // The second commit stores the policy and state values set after the object
                    // already exists.
                    nativeOperations.CommitChanges(dirEntry);

                    // This passes the negation, so cannotChangePassword true sets the right to
                    // false; it runs after the second commit.
                    if (cannotChangePasswordAttribute != null)
                        nativeOperations.SetChangePasswordRight(dirEntry, !cannotChangePasswordAttribute.GetBooleanValue());

                    // The distinguished name is assembled from the naming attribute, the name and
                    // the parent path.
                    return Utils.MakeSystemEntryForDirectoryEntry(objectType, AdParser.BuildDnS(namingAttribute, name, parentPath), dirEntry, attributesToLoad);
                }
                catch (Exception)
                {
                    try
                    {
                        nativeOperations.DeleteTree(dirEntry);
                    }
                    catch (Exception e)
                    {
                        // A failed deletion is only logged, so the caller receives the original
                        // exception rather than the cleanup one.
                        log.WarnException(ErrorStrings.CanNotDeleteObject, e);
                    }
                    throw;
                }
            }
        }
    }
}
