/*
 * Holds the settings that the wizard pages bind to for the old installation's databases,
 * authentication and code file. Every setter raises a change notification carrying the property's
 * own name. MigrationWizardViewModel.ApplyDbSettings later reads the server, database names,
 * authentication choice, credentials and shared key from here into the MigrationContext.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses
{
    public class DbModel : Notifier
    {
        /// <summary>
        /// Defaults to Windows authentication, so ApplyDbSettings ignores Login and Password until
        /// the user turns this off.
        /// </summary>
        private bool _useWindowsAuth = true;
        private string _sqlServer;
        private string _configurationDb;
        private string _executionDb;
        private string _login;
        private string _password;
        private string _codeFileName;
        private string _codeFilePassword;
        /// <summary>
        /// Copied unchanged into MigrationContext.SharedKey by ApplyDbSettings.
        /// </summary>
        private string _sharedKey;
        private bool _overrideSharedKey;

        /// <summary>
        /// One server name is used for both the configuration and the execution database configs.
        /// </summary>
        public string SQLServer
        {
            get { return _sqlServer; }
            set
            {
                _sqlServer = value;
                Notify("SQLServer");
            }
        }
        public string ConfigurationDb
        {
            get { return _configurationDb; }
            set
            {
                _configurationDb = value;
                Notify("ConfigurationDb");
            }
        }
        public string ExecutionDb
        {
            get { return _executionDb; }
            set
            {
                _executionDb = value;
                Notify("ExecutionDb");
            }
        }
        /// <summary>
        /// When true, ApplyDbSettings sets IntegratedSecurity to 1 and leaves UserId and
        /// ClearTextPassword null. When false, it sets IntegratedSecurity to 0 and passes Login and
        /// Password.
        /// </summary>
        public bool UseWindowsAuth
        {
            get { return _useWindowsAuth; }
            set
            {
                _useWindowsAuth = value; 
                Notify("UseWindowsAuth");
            }
        }
        public string Login
        {
            get { return _login; }
            set
            {
                _login = value;
                Notify("Login");
            }
        }
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                Notify("Password");
            }
        }
        public string CodeFileName
        {
            get { return _codeFileName; }
            set
            {
                _codeFileName = value;
                Notify("CodeFileName");
            }
        }
        public string CodeFilePassword
        {
            get { return _codeFilePassword; }
            set
            {
                _codeFilePassword = value;
                Notify("CodeFilePassword");
            }
        }
        public string SharedKey
        {
            get { return _sharedKey; }
            set
            {
                _sharedKey = value;
                Notify("SharedKey");
            }
        }
        public bool OverrideSharedKey
        {
            get { return _overrideSharedKey; }
            set
            {
                _overrideSharedKey = value;
                Notify("OverrideSharedKey");
            }
        }
        /// <summary>
        /// The getter returns true in every case and the setter discards its value. Assigning
        /// anything only raises a "Modified" notification.
        /// </summary>
        public bool Modified
        {
            get { return true; }
            set { Notify("Modified"); }
        }

        /// <summary>
        /// Assigns through the properties so notifications fire; the values match the field
        /// defaults.
        /// </summary>
        public DbModel()
        {
            UseWindowsAuth = true;
            OverrideSharedKey = false;
        }
    }
}
