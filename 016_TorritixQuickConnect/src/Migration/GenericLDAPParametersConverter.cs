/*
 * Builds a converter for each LDAP connection parameter; each converter reads the value from the
 * input collection and writes it into the output collection's LDAP settings. Both helpers are
 * captured by the converters' lambdas, so no value is read or written here, only when a converter
 * runs. The dictionary keys name the parameters, and an entry already under the same key is
 * overwritten.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.GenericLDAPConnector;
using Torritix.QuickConnect.Migration.GenericLDAP;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Migration
{
    internal class GenericLDAPParametersConverter : ConnectionParametersConverter
    {
        public override void CreateConverters(IConnectionParameterCollection input, IConnectionParameterCollection output, IDictionary<string, IConnectionParameterConverter> result)
        {
            var inputHelper = new GenericLDAPConnectionInfoHelper5x(input);
            // The setters below write through the helper that Bind(output) returns.
            var outputHelper = new LdapConnectionInfoHelper().Bind(output);
            
            result["server"] = new SimpleConnectionParamterConverter<string>(() => inputHelper.Server, v => outputHelper.Server.Value = v);
            result["port"] = new SimpleConnectionParamterConverter<Int32>(() => inputHelper.Port, v => outputHelper.Port.Value = v);
            result["user"] = new SimpleConnectionParamterConverter<string>(() => inputHelper.User, v => outputHelper.User.Value = v);
            result["password"] = new SimpleConnectionParamterConverter<string>(() => inputHelper.Password, v => outputHelper.Password.Value = v);
            // These two converters take the whole output helper instead of a single setter.
            result["use-service-account"] = new UseServiceAccountConverter(() => inputHelper.UseServiceAccount, outputHelper);
            result["anonymous"] = new AnonymousConverter(() => inputHelper.Anonymous, outputHelper);
            // The key and the output property differ in name: this value goes to Ssl.
            result["secure-sockets-layer"] = new SimpleConnectionParamterConverter<Boolean>(() => inputHelper.SecureSocketsLayer, v => outputHelper.Ssl.Value = v);
            result["default-naming-attribute"] = new SimpleConnectionParamterConverter<string>(() => inputHelper.DefaultNamingAttribute, v => outputHelper.DefaultNamingAttribute.Value = v);
            // Naming attributes and naming contexts get both helpers whole, not single getters and
            // setters.
            result["naming-attributes"] = new NamingAttributesConverter(inputHelper, outputHelper);
            result["naming-contexts"] = new NamingContextsConverter(inputHelper, outputHelper);
            // These keys are camel-case and map to differently named properties:
            // passSyncObjectType goes to UserAccountClassName and passSyncAttribute to
            // PwdAttrName. Renaming a key changes what a caller finds under it.
            result["passSyncObjectType"] = new SimpleConnectionParamterConverter<string>(() => inputHelper.UserAccountClassName, v => outputHelper.UserAccountClassName.Value = v);
            result["passSyncAttribute"] = new SimpleConnectionParamterConverter<string>(() => inputHelper.PwdAttrName, v => outputHelper.PwdAttrName.Value = v);
            // The password attribute type is carried as a QcAttributeType value, not as text.
            result["pwdAttrType"] = new SimpleConnectionParamterConverter<QcAttributeType>(() => inputHelper.PwdAttrType, v => outputHelper.PwdAttrType.Value = v);

        }
    }
}
