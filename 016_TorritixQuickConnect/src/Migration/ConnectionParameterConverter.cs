/*
 * Each class here handles one migration step, and calling Convert moves one setting from an input
 * source to the output. The input is a delegate or the 5x helper aliased as GenericLDAPConnection,
 * and the output is a delegate or an LdapConnectionInfoHelper. The two boolean converters both
 * write BindType. When both run, the later one's write stands.
 */
using System;
using Torritix.QuickConnect.Connectors.GenericLDAPConnector;
using Torritix.QuickConnect.UnifiedConnectorModel;
using GenericLDAPConnection = Torritix.QuickConnect.Migration.GenericLDAP.GenericLDAPConnectionInfoHelper5x;

namespace Torritix.QuickConnect.Migration
{
    interface IConnectionParameterConverter
    {
        void Convert();
    }

    class SimpleConnectionParamterConverter<T> : IConnectionParameterConverter
    {
        private Func<T> inFunc;
        private Action<T> outFunc;

        public SimpleConnectionParamterConverter(Func<T> inFunc, Action<T> outFunc)
        {
            this.inFunc = inFunc;
            this.outFunc = outFunc;
        }

        /// <summary>
        /// Reads from inFunc and writes the same value to outFunc.
        /// </summary>
        public void Convert()
        {
            outFunc(inFunc());
        }
    }

    class UseServiceAccountConverter : IConnectionParameterConverter
    {
        private Func<bool> inFunc;
        private LdapConnectionInfoHelper outputHelper;

        public UseServiceAccountConverter(Func<bool> inFunc, LdapConnectionInfoHelper outputHelper)
        {
            this.inFunc = inFunc;
            this.outputHelper = outputHelper;
        }

        public void Convert()
        {
            // True maps to BindUsingServiceAccount and false to BindWithCredentials, so this
            // always writes BindType.
            bool useServiceAccount = inFunc();
            if (useServiceAccount)
            {
                outputHelper.BindType.Value = BindTypes.BindUsingServiceAccount;
            }
            else
            {
                outputHelper.BindType.Value = BindTypes.BindWithCredentials;
            }
        }
    }

    class AnonymousConverter : IConnectionParameterConverter
    {
        private Func<bool> inFunc;
        private LdapConnectionInfoHelper outputHelper;

        public AnonymousConverter(Func<bool> inFunc, LdapConnectionInfoHelper outputHelper)
        {
            this.inFunc = inFunc;
            this.outputHelper = outputHelper;
        }

        /// <summary>
        /// Only a true flag writes anything. A false flag leaves BindType, User and Password as
        /// they were.
        /// </summary>
        public void Convert()
        {
            bool anonymous = inFunc();
            if (anonymous)
            {
                outputHelper.BindType.Value = BindTypes.BindWithCredentials;
                outputHelper.User.Value = null;
                outputHelper.Password.Value = null;
            }
        }
    }

    class NamingAttributesConverter : IConnectionParameterConverter
    {
        private GenericLDAPConnection inputHelper;

        private LdapConnectionInfoHelper outputHelper;

        public NamingAttributesConverter(GenericLDAPConnection inputHelper, LdapConnectionInfoHelper outputHelper)
        {
            this.inputHelper = inputHelper;
            this.outputHelper = outputHelper;
        }


        /// <summary>
        /// Each key/value pair goes through SetNamingAttribute. Keys that differ only in case end
        /// up as one entry holding the last value, and a pair with an empty value removes that
        /// type.
        /// </summary>
        public void Convert()
        {
            foreach (var na in inputHelper.NamingAttributes)
            {
                outputHelper.NamingAttributes.SetNamingAttribute(new NamingAttributeConfiguration
                {
                    ObjectType = na.Key,
                    AttributeName = na.Value
                });
            }
        }
    }

    class NamingContextsConverter : IConnectionParameterConverter
    {
        private GenericLDAPConnection inputHelper;

        private LdapConnectionInfoHelper outputHelper;

        public NamingContextsConverter(GenericLDAPConnection inputHelper, LdapConnectionInfoHelper outputHelper)
        {
            this.inputHelper = inputHelper;
            this.outputHelper = outputHelper;
        }


        /// <summary>
        /// Copies Dn, IsChecked and IsManuallyAdded from each input context into a new
        /// configuration for the output helper.
        /// </summary>
        public void Convert()
        {
            foreach (var nc in inputHelper.NamingContexts)
            {
                outputHelper.NamingContexts.SetNamingContext(new NamingContextConfiguration
                {
                    Dn = nc.Dn,
                    IsChecked = nc.IsChecked,
                    IsManuallyAdded = nc.IsManuallyAdded
                });
            }
        }
    }
}
