/*
 * Adapts a LyncConnection to the unified connector interfaces, with each interface method handing
 * its work to that one connection. Connect creates the connection and Disconnect disposes and
 * clears it. Every other member except IsConnected uses _connection, so Connect must come first.
 * Each operation picks its branch from the object type, compared without regard to case: "user",
 * one of LyncConnection.PolicyTypes, or "lyncsettings". Any other type throws. Only users can be
 * created, modified or deleted. Policy assignments and policy membership change only through the
 * object-reference attribute methods, and results come back as SystemEntry objects built by
 * GetQcObject from the requested attribute names.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NLog;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.LyncConnector
{
    public class LyncConnector : IConnect, ISchema, IImport, IExport, IObjectReferenceAttributesSupport
    {
        #region Logger

        /// <summary>
        /// Static, so every connector instance in the process writes through the same logger.
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        #endregion

        #region IConnect Members

        /// <summary>
        /// Null until Connect and set back to null by Disconnect; IsConnected reports exactly this.
        /// </summary>
        private LyncConnection _connection;

        void IConnect.Connect(IConnectionParameterCollection connectionParameters)
        {
            _log.Debug("Connecting");
            // The constructor of LyncConnection is the whole connect step; if it throws, the field
            // keeps its earlier value.
            _connection = new LyncConnection(connectionParameters);
            _log.Debug("Connected");
        }

        void IConnect.Disconnect()
        {
            _log.Debug("Disconnecting");
            // Requires a prior Connect, since a null field throws here.
            _connection.Dispose();
            // Clearing the field is what makes IsConnected return false afterwards.
            _connection = null;
            _log.Debug("Disconnected");
        }

        bool IConnect.IsConnected()
        {
            return _connection != null;
        }

        #endregion

        #region ISchema Members

        IEnumerable<ClassSchemaDefinition> ISchema.GetClasses()
        {
            _log.Debug("GetClasses");
            return _connection.GetClasses();
        }

        IEnumerable<AttributeSchemaDefinition> ISchema.GetAttributes(string className)
        {
            _log.Debug("GetAttributes({0})", className);
            return _connection.GetAttributes(className);
        }

        #endregion

        #region IImport Members

        IEnumerable<SystemEntry> IImport.Import(ImportContext context)
        {
            _log.Debug("Import {0}", context.ObjectType);
            // Lowercasing lets "User", "USER" and "user" all reach the same branch below.
            string objectType = context.ObjectType.ToLower();
            if (objectType == "user")
            {
                // GetUsers runs now, but Select converts each user only when the caller enumerates
                // the result.
                return _connection.GetUsers().Select(item => item.GetQcObject(context.AttributesToLoad));
            }

            // Each policy type is lowercased too, so the match ignores case on both sides.
            if (LyncConnection.PolicyTypes.Any(item => item.ToLower() == objectType))
            {
                // The type is passed in its original case, not the lowercased copy.
                return _connection.GetPolicies(context.ObjectType).Select(item => item.GetQcObject(context.AttributesToLoad));
            }

            // The settings are a single entry, wrapped in a one-element array to fit the return
            // type.
            if (objectType == "lyncsettings")
            {
                return new[] { _connection.GetSettingsSystemEntry(context.AttributesToLoad) };
            }
            throw new Exception(string.Format(Resources.Text_UnknownObjectTypeFormat, objectType));
       }

        SystemEntry IImport.ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            _log.Debug("ReimportObject {0}", objectToReimport);
            string objectType = objectToReimport.ObjectType.ToLower();

            if (objectType == "user")
            {
                // An empty or null identity is rejected before any lookup is made.
                string identity = _connection.GetUserIdentity(objectToReimport.Attributes, false);
                if (string.IsNullOrEmpty(identity))
                {
                    throw new Exception(Resources.Text_UserIdentityNotSpecified);
                }

                LyncUser user = _connection.GetUser(identity, null);
                // A null result from GetUser means no such user.
                if (user == null)
                {
                    throw new Exception(string.Format(Resources.Text_UserNotFoundFormat, identity));
                }
                return user.GetQcObject(attributesToLoad);
            }

            if (LyncConnection.PolicyTypes.Any(item => item.ToLower() == objectType))
            {
                // Policies are found by their Identity attribute, which must be present on the
                // entry.
                if (!objectToReimport.Attributes.Contains("Identity"))
                {
                    throw new Exception(Resources.Text_PolicyIdentityNotSpecified);
                }
                string identity = objectToReimport.Attributes["Identity"].GetStringValue();
                // As in Import, the original-case type is passed on.
                LyncPolicy policy = _connection.GetPolicy(objectToReimport.ObjectType, identity);
                if (policy == null)
                {
                    throw new Exception(string.Format(Resources.Text_PolicyNotFoundFormat, identity));
                }
                return policy.GetQcObject(attributesToLoad);
            }

            if (objectType == "lyncsettings")
            {
                return _connection.GetSettingsSystemEntry(attributesToLoad);
            }
            
            throw new Exception(string.Format(Resources.Text_UnknownObjectTypeFormat, objectType));
        }

        #endregion

        #region IExport Members

        SystemEntry IExport.Create(ICreateRequest request, QcAttributeNameCollection attributesToLoad)
        {
            string objectType = request.ObjectType;
            // Create accepts only users; the type compare ignores case here instead of
            // lowercasing.
            if (string.Compare(objectType, "User", StringComparison.OrdinalIgnoreCase) == 0)
            {
                LyncUser user = _connection.CreateUser(request.Attributes);
                return user.GetQcObject(attributesToLoad);
            }
            throw new Exception(string.Format(Resources.Text_UnknownObjectTypeFormat, objectType));
        }

        void IExport.Delete(SystemEntry targetObject)
        {
            string objectType = targetObject.ObjectType.ToLower();
            if (objectType == "user")
            {
                // The whole SystemEntry is handed to the connection, which finds the user from it.
                _connection.DeleteUser(targetObject);
                return;
            }
            throw new Exception(string.Format(Resources.Text_UnknownObjectTypeFormat, objectType));
        }

        SystemEntry IExport.Modify(SystemEntry targetObject, IModifyAttributesRequest request, QcAttributeNameCollection attributesToLoad)
        {
            string objectType = targetObject.ObjectType.ToLower();
            if (objectType == "user")
            {
                // The user returned by the connection is converted, so the caller gets its state
                // after the change.
                LyncUser user = _connection.ModifyUser(targetObject, request.Attributes);
                return user.GetQcObject(attributesToLoad);
            }

            throw new Exception(string.Format(Resources.Text_UnknownObjectTypeFormat, objectType));
        }

        SystemEntry IExport.Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad)
        {
            // Moving and renaming are refused for every object type.
            throw new NotSupportedException();
        }

        SystemEntry IExport.Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IObjectReferenceAttributesSupport Members

        /// <summary>
        /// For a user, the attribute name is a policy type, and the user's property of that name
        /// holds the policy name. For example, a property X with value Y leads to GetPolicy("X",
        /// "Y") and a one-entry result. For a policy, only the "Members" attribute is served.
        /// </summary>
        IEnumerable<SystemEntry> IObjectReferenceAttributesSupport.GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            string objectType = targetObject.ObjectType;
            if (string.Compare(objectType, "User", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string identity = _connection.GetUserIdentity(targetObject.Attributes, false);
                LyncUser user = _connection.GetUser(identity, null);
                // A missing property means no policy reference, so an empty sequence is returned.
                if (!user.Properties.ContainsKey(attributeName))
                {
                    return new SystemEntry[0];
                }
                string policyName = user.Properties[attributeName].ToString();
                // The attribute name also serves as the policy type for the lookup.
                LyncPolicy policy = _connection.GetPolicy(attributeName, policyName);
                return new[] { policy.GetQcObject(attributesToLoad) };
            }
            
            // A policy type paired with any attribute other than "Members" skips this branch and
            // ends in the unknown-type exception.
            if (LyncConnection.PolicyTypes.Any(item => string.Compare(objectType, item, StringComparison.OrdinalIgnoreCase) == 0) && string.Compare(attributeName, "Members", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return _connection.GetPolicyMembers(targetObject, attributesToLoad);
            }

            throw new Exception(string.Format(Resources.Text_UnknownObjectTypeFormat, objectType));
        }

        void IObjectReferenceAttributesSupport.UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values)
        {
            string objectType = targetObject.ObjectType;
            if (string.Compare(objectType, "User", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string userIdentity = _connection.GetUserIdentity(targetObject.Attributes, false);
                // The domain controller is read from the same attributes and passed along with the
                // policy change.
                string domainController = _connection.GetUserDomainController(targetObject.Attributes, false);
                if (string.IsNullOrEmpty(userIdentity))
                {
                    _log.Error("Target object doesn't contain the anchor attribute.");
                    throw new Exception("Target object doesn't contain the anchor attribute.");
                }

                string policyName = null;
                // Delete (the policy taken away) passes a null policy name. Otherwise the loop keeps the last value's
                // Identity, so with several values only the last is applied, and with none the
                // name stays null.
                if (operation != QcAttributeOperation.Delete)
                {
                    foreach (var item in values)
                    {
                        policyName = item.Attributes["Identity"].GetStringValue();
                    }
                }

                // The attribute name again serves as the policy type being set.
                _connection.SetUserPolicy(userIdentity, attributeName, policyName, domainController);
                return;
            }
            
            if (LyncConnection.PolicyTypes.Any(item => string.Compare(objectType, item, StringComparison.OrdinalIgnoreCase) == 0) && string.Compare(attributeName, "Members", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Membership changes go to the connection with the operation and values unchanged.
                _connection.UpdatePolicyMembers(targetObject, operation, values);
                return;
            }

            throw new Exception(string.Format(Resources.Text_UnknownObjectTypeFormat, objectType));
        }

        #endregion
    }
}
