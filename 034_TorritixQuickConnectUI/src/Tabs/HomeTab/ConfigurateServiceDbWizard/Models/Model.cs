namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models
{
    using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

    /// <summary>
    /// Model used to join QC to existing DB
    /// </summary>
    internal class Model : Notifier
    {
        /// <summary>
        /// Shared by every page and view model of the wizard, so a value entered on one page is
        /// read later by another. For example, SQLServer and both database names are read when the
        /// code file is saved.
        /// </summary>
        private string sqlServer;
        private string configurationDb;
        private string executionDb;
        private bool useWindowsAuth;
        private string login;
        private string password;
        private string codeFileName;
        private string codeFilePassword;
        private string sharedKey;
        private bool overrideSharedKey;

        /// <summary>
        /// Prepares a new instance of the <see cref="Model"/> class.
        /// </summary>
        public Model()
        {
            // Windows Authentication is the default, and Login and Password stay null until the
            // user enters them.
            useWindowsAuth = true;
            overrideSharedKey = false;
        }

        /// <summary>
        /// Gets or sets the name of the SQL server hosting the QC configuration database.
        /// </summary>
        public string SQLServer
        {
            get
            {
                return sqlServer;
            }
            set
            {
                sqlServer = value;
                // The string passed to Notify must match the property name exactly or bound
                // controls will not refresh. Every setter notifies, even when the value is
                // unchanged.
                Notify("SQLServer");
            }
        }

        /// <summary>
        /// Gets or sets the name of the DB instance holding the configuration information.
        /// </summary>
        public string ConfigurationDb
        {
            get
            {
                return configurationDb;
            }
            set
            {
                configurationDb = value;
                Notify("ConfigurationDb");
            }
        }

        /// <summary>
        /// Gets or sets the name of the DB instance holding reporting information.
        /// </summary>
        public string ExecutionDb
        {
            get
            {
                return executionDb;
            }
            set
            {
                executionDb = value;
                Notify("ExecutionDb");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use Windows Authentication mode.
        /// </summary>
        public bool UseWindowsAuth
        {
            get
            {
                return useWindowsAuth;
            }
            set
            {
                useWindowsAuth = value;
                Notify("UseWindowsAuth");
            }
        }

        /// <summary>
        /// Gets or sets the logon login.
        /// </summary>
        public string Login
        {
            get
            {
                return login;
            }
            set
            {
                login = value;
                Notify("Login");
            }
        }

        /// <summary>
        /// Gets or sets the logon password.
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                Notify("Password");
            }
        }

        /// <summary>
        /// Gets or sets the name of the code file holding the encryption keys.
        /// </summary>
        public string CodeFileName
        {
            get
            {
                return codeFileName;
            }
            set
            {
                codeFileName = value;
                Notify("CodeFileName");
            }
        }

        /// <summary>
        /// Gets or sets the password protecting the encryption keys code file.
        /// </summary>
        public string CodeFilePassword
        {
            get
            {
                return codeFilePassword;
            }
            set
            {
                codeFilePassword = value;
                Notify("CodeFilePassword");
            }
        }

        /// <summary>
        /// Gets or sets the shared key.
        /// </summary>
        public string SharedKey
        {
            get
            {
                return sharedKey;
            }
            set
            {
                // Filled by CodeFileViewModel.SaveCodeFile with a newly created key, which is then
                // written into the code file as its encryption key.
                sharedKey = value;
                Notify("SharedKey");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [override shared key].
        /// </summary>
        /// <value><c>true</c> if [override shared key]; otherwise, <c>false</c>.</value>
        public bool OverrideSharedKey
        {
            get
            {
                return overrideSharedKey;
            }
            set
            {
                overrideSharedKey = value;
                Notify("OverrideSharedKey");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Model"/> is modified.
        /// </summary>
        /// <value><c>true</c> if modified; otherwise, <c>false</c>.</value>
        public bool Modified
        {
            get
            {
                return true;
            }
            set
            {
                Notify("Modified");
            }
        }
    }
}
