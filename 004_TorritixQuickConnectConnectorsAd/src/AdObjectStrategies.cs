namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using System.DirectoryServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.Connectors.AdConnectorBase;
    using Torritix.QuickConnect.Connectors.AdsiConnector.ModificationObjectStrategies;
    using Torritix.QuickConnect.Connectors.AdConnectorBase.MoveObjectStrategies;
    using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectCreationStrategies;
    using IObjectCreationStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies.IObjectCreationStrategy;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>Names of the pseudo-attributes a request uses for a user's password.</summary>
    internal static class AdPasswordAttributes
    {
        /// <summary>Carries the plain-text password to set.</summary>
        public const string NewPassword = "password_C582DC29-4195-47a1-9753-074AA70F7B6F";

        /// <summary>The directory attribute that takes a new password: the quoted text in UTF-16LE.</summary>
        public const string UnicodePwd = "unicodePwd";

        public static byte[] EncodePassword(string password)
        {
            return Encoding.Unicode.GetBytes("\"" + password + "\"");
        }
    }

    /// <summary>The common creation; a name clash reported by the directory becomes ObjectAlreadyExistException.</summary>
    internal class AdCommonObjectCreationStrategy : CommonObjectCreationStrategy
    {
        public override SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                return base.CreateObject(bindingInfo, objectType, parentPath, name, attributes, namingAttribute, attributesToLoad);
            }
            catch (COMException e)
            {
                if (e.ErrorCode == -2147019886) throw new ObjectAlreadyExistException(name, e);
                throw;
            }
        }
    }

    /// <summary>
    /// Creates the user with its ordinary attributes, then sets its password in a second commit
    /// (a password can only be set on an existing account); if that fails the new user is deleted.
    /// </summary>
    internal class AdUserCreationStrategy : AdCommonObjectCreationStrategy
    {
        private readonly ConnectorConfig configuration;

        public AdUserCreationStrategy(ConnectorConfig configuration)
        {
            this.configuration = configuration;
        }

        public override SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad)
        {
            var password = attributes[AdPasswordAttributes.NewPassword];
            if (password != null) attributes.Remove(password.Name);
            var created = base.CreateObject(bindingInfo, objectType, parentPath, name, attributes, namingAttribute, attributesToLoad);
            if (password == null) return created;
            using (var entry = AdsiUtility.CreateDirectoryEntry(bindingInfo, created.Path))
            {
                try
                {
                    AdsiUtility.SetPropertyValue(entry, AdPasswordAttributes.UnicodePwd, AdPasswordAttributes.EncodePassword(password.GetStringValue()));
                    entry.CommitChanges();
                }
                catch
                {
                    entry.DeleteTree();
                    throw;
                }
            }
            return created;
        }
    }

    /// <summary>The common modification; the password pseudo-attribute is written to unicodePwd.</summary>
    internal class AdUserObjectModificationStrategy : CommonObjectModificationStrategy
    {
        private readonly ConnectorConfig configuration;

        public AdUserObjectModificationStrategy(ConnectorConfig configuration)
        {
            this.configuration = configuration;
        }

        protected override void SetAttribute(DirectoryEntry obj, QcAttributeModification attribute)
        {
            if (string.Equals(attribute.Name, AdPasswordAttributes.NewPassword, System.StringComparison.OrdinalIgnoreCase))
            {
                AdsiUtility.SetPropertyValue(obj, AdPasswordAttributes.UnicodePwd, AdPasswordAttributes.EncodePassword(attribute.GetStringValue()));
                return;
            }
            base.SetAttribute(obj, attribute);
        }
    }

    /// <summary>The common move and rename; a name clash becomes ObjectAlreadyExistException.</summary>
    internal class AdMoveObjectStrategy : CommonMoveObjectStrategy
    {
        public override SystemEntry MoveObject(BindingInfo bindingInfo, SystemEntry targetObject, string newParentPath, string newName, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                return base.MoveObject(bindingInfo, targetObject, newParentPath, newName, attributesToLoad);
            }
            catch (COMException e)
            {
                if (e.ErrorCode == -2147019886) throw new ObjectAlreadyExistException(newName, e);
                throw;
            }
        }
    }

    /// <summary>
    /// Wraps a creation strategy: the password hash attribute that the connector offers on import
    /// (ConnectorConfig PasswordHashManager) is captured by the agent, never exported, so it is
    /// dropped from the new object's attributes.
    /// </summary>
    internal class ExportSpecialAttributesCreationStrategy : IObjectCreationStrategy
    {
        private readonly ConnectorConfig configuration;
        private readonly IObjectCreationStrategy inner;

        public ExportSpecialAttributesCreationStrategy(ConnectorConfig configuration, IObjectCreationStrategy inner)
        {
            this.configuration = configuration;
            this.inner = inner;
        }

        public SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad)
        {
            if (configuration.PasswordHashManagerConfig.Enable) attributes.Remove(configuration.PasswordHashManagerConfig.PwdHashAttribute);
            return inner.CreateObject(bindingInfo, objectType, parentPath, name, attributes, namingAttribute, attributesToLoad);
        }
    }

    /// <summary>As ExportSpecialAttributesCreationStrategy, for modifications.</summary>
    internal class ExportSpecialAttributesModificationStrategy : IObjectModificationStrategy
    {
        private readonly ConnectorConfig configuration;
        private readonly IObjectModificationStrategy inner;

        public ExportSpecialAttributesModificationStrategy(ConnectorConfig configuration, IObjectModificationStrategy inner)
        {
            this.configuration = configuration;
            this.inner = inner;
        }

        public SystemEntry ModifyObject(BindingInfo bindingInfo, SystemEntry targetObject, QcAttributeModificationCollection attributes, QcAttributeNameCollection attributesToLoad)
        {
            if (configuration.PasswordHashManagerConfig.Enable) attributes.Remove(configuration.PasswordHashManagerConfig.PwdHashAttribute);
            return inner.ModifyObject(bindingInfo, targetObject, attributes, attributesToLoad);
        }
    }
}
