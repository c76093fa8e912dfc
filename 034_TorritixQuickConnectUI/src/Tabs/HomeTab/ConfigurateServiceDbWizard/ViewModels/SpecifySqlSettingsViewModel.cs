/*
 * Supports the SQL connection step: server, database names, authentication choice and login, all
 * read and written through the shared model. Database names pass through a mode object. In single
 * mode the execution database is kept equal to the configuration database and its field shows
 * empty. In separate mode both names pass straight through. UpdateFromModel chooses the mode from
 * the model's current names at construction and whenever the model reports Modified, and
 * UseSeparateExecutionDb switches it by hand. Authentication is a group of two options whose
 * selection writes UseWindowsAuth.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels
{
    internal class SpecifySqlSettingsViewModel : ViewModelBase
    {        
        /// <summary>
        /// MakeAuthOptions adds WindowsAuth first and SQLAuth second, and it selects them by those
        /// positions.
        /// </summary>
        public enum AuthType
        {
            WindowsAuth,
            SQLAuth
        };

        private OptionsGroup<AuthType> authTypes;

        private Model model;
        /// <summary>
        /// Defaults to true. It raises no change notification, so an owner must set it before the
        /// view binds.
        /// </summary>
        private bool canChangeSqlServer = true;
        private PropertyObserver<Model> modelObserver;
        /// <summary>
        /// Assigned in the constructor by UpdateFromModel, whose branches both set it, so it is set
        /// before any property reads it.
        /// </summary>
        private SpecifyDbMode specifyDbMode;        

        public SpecifySqlSettingsViewModel(Model model)
        {
            this.model = model;
            UpdateFromModel(model);
            
            // Runs UpdateFromModel again when the model's Modified property is reported, for
            // example after a code file import sets it.
            modelObserver = new PropertyObserver<Model>(model).RegisterHandler(m => m.Modified, UpdateFromModel);
        }

        public string SQLServer
        {
            get { return model.SQLServer; }
            set { model.SQLServer = value; }
        }

        public string ConfigurationDb
        {
            get { return specifyDbMode.ConfigurationDb; }
            set { specifyDbMode.ConfigurationDb = value; }
        }

        public string ExecutionDb
        {
            get { return specifyDbMode.ExecutionDb; }
            set { specifyDbMode.ExecutionDb = value; }
        }

        public string Login
        {
            get { return model.Login; }
            set { model.Login = value; }
        }

        public string Password
        {
            get { return model.Password; }
            set { model.Password = value; }
        }

        public IList<OptionViewModel<AuthType>> AuthTypes
        {
            get
            {
                // Built on first read. Selecting the current option while building already writes
                // the auth type back to the model.
                if (authTypes == null)
                {
                    authTypes = MakeAuthOptions();
                }
                return authTypes.Options;
            }
        }

        public bool UseSqlAuth
        {
            get { return !model.UseWindowsAuth; }
        }

        public bool CanChangeSqlServer
        {
            get { return canChangeSqlServer; }
            set { canChangeSqlServer = value; }
        }

        public bool UseSeparateExecutionDb
        {
            get { return specifyDbMode is SeparateExecutionDbMode; }
            set
            {
                // Only a real change swaps the mode. Turning it off creates a SingleDbMode, whose
                // constructor copies the configuration name over the execution name in the model.
                var isSeparateMode = specifyDbMode is SeparateExecutionDbMode;

                if (isSeparateMode != value)
                {
                    if (value)
                    {
                        specifyDbMode = new SeparateExecutionDbMode(model);
                    }
                    else
                    {
                        specifyDbMode = new SingleDbMode(model);
                    }

                    Notify("ConfigurationDb");
                    Notify("ExecutionDb");
                    Notify("UseSeparateExecutionDb");
                }
            }
        }

        /// <summary>
        /// Checks the model, not the mode object, so in single mode ExecutionDb passes because it
        /// mirrors the configuration name.
        /// </summary>
        internal bool IsValid()
        {
            if (String.IsNullOrEmpty(model.SQLServer))
            {
                return false;
            }

            if (String.IsNullOrEmpty(model.ConfigurationDb))
            {
                return false;
            }

            if (String.IsNullOrEmpty(model.ExecutionDb))
            {
                return false;
            }

            // Only the login is required, and only for SQL authentication; the password is never
            // checked.
            if (!model.UseWindowsAuth)
            {
                if (String.IsNullOrEmpty(model.Login))
                {
                    return false;
                }
            }

            return true;
        }

        private OptionsGroup<AuthType> MakeAuthOptions()
        {
            var options = new OptionsGroup<AuthType>(ChangeAuthType);
            options.AddOption("Use Windows authentication", AuthType.WindowsAuth);
            options.AddOption("Use SQL Server authentication", AuthType.SQLAuth);

            if (model.UseWindowsAuth)
            {
                // Selecting an option calls ChangeAuthType through the group, which writes the
                // same UseWindowsAuth value back and announces UseSqlAuth.
                options.Options[0].IsSelected = true;
            }
            else
            {
                options.Options[1].IsSelected = true;
            }

            return options;
        }

        private void ChangeAuthType(AuthType value)
        {
            if (value == AuthType.WindowsAuth)
            {
                model.UseWindowsAuth = true;
            }
            else
            {
                model.UseWindowsAuth = false;
            }

            // UseSqlAuth is derived from UseWindowsAuth, so its change is announced here.
            Notify("UseSqlAuth");
        }

        private void UpdateFromModel(Model m)
        {
            // The comparison ignores case. Example: "Cfg" and "cfg" choose SingleDbMode, whose
            // constructor then sets ExecutionDb to "Cfg". Two nulls count as equal; null and an
            // empty string do not.
            if ((String.Equals(m.ConfigurationDb, m.ExecutionDb, StringComparison.OrdinalIgnoreCase)))
            {
                specifyDbMode = new SingleDbMode(m);
            }
            else
            {
                specifyDbMode = new SeparateExecutionDbMode(m);
            }

            Notify("ConfigurationDb");
            Notify("ExecutionDb");
            Notify("UseSeparateExecutionDb");
            Notify("SQLServer");
        }

        /// <summary>
        /// Decides how the two database fields map onto the model; each subclass wraps that same
        /// model.
        /// </summary>
        private abstract class SpecifyDbMode
        {
            public abstract string ConfigurationDb { get; set; }
            public abstract string ExecutionDb { get; set; }
        }

        private class SeparateExecutionDbMode : SpecifyDbMode
        {
            private Model model;

            public SeparateExecutionDbMode(Model model)
            {
                this.model = model;
            }

            public override string ConfigurationDb
            {
                get { return model.ConfigurationDb; }
                set
                {
                    // The comparison is ordinal, so a change in case alone is still written.
                    if (!String.Equals(model.ConfigurationDb, value))
                    {
                        model.ConfigurationDb = value;
                    }
                }
            }

            public override string ExecutionDb
            {
                get { return model.ExecutionDb; }
                set
                {
                    if (!String.Equals(model.ExecutionDb, value))
                    {
                        model.ExecutionDb = value;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the model's ExecutionDb equal to its ConfigurationDb.
        /// </summary>
        private class SingleDbMode : SpecifyDbMode
        {
            private Model model;

            public SingleDbMode(Model model)
            {
                this.model = model;
                this.model.ExecutionDb = this.model.ConfigurationDb;    // force reset execution db in case it's different from config db
            }

            public override string ConfigurationDb
            {
                get { return model.ConfigurationDb; }
                set
                {
                    if (!String.Equals(model.ConfigurationDb, value))
                    {
                        model.ConfigurationDb = value;
                        // Each change to the configuration name is copied to the execution name so
                        // the two stay equal.
                        model.ExecutionDb = value;
                    }
                }
            }

            public override string ExecutionDb
            {
                get
                {
                    // In this mode the execution field shows empty and ignores writes; the real
                    // value stays in the model.
                    return String.Empty;
                }
                set { }
            }
        }
    }    
}
