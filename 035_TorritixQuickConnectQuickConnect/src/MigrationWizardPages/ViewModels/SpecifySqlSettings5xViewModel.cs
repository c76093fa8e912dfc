/*
 * Backs a wizard page where SQL connection settings are entered, reading and writing them on a
 * shared DbModel. The authentication choice is shown as a two-option group built on first access.
 * Picking an option calls back into the model and raises a change notice for UseSqlAuth so bound
 * controls can react. IsValid gates progress by checking the required fields, and requires a login
 * only for SQL authentication.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels
{
    internal class SpecifySqlSettings5xViewModel : Notifier
    {
        public enum AuthType
        {
            WindowsAuth,
            SQLAuth
        }

        private OptionsGroup<AuthType> _authTypes;
        private DbModel _model;
        private bool _canEdit = true;
        private WizardPage _nextPage;

        public DbModel Model { get => _model; set => _model = value; }
        public WizardPage NextPage { get => _nextPage; set => _nextPage = value; }
        /// <summary>
        /// Only CanEdit raises a change notice when set; Model and NextPage do not.
        /// </summary>
        public bool CanEdit { get => _canEdit; set { _canEdit = value; Notify("CanEdit"); } }

        public SpecifySqlSettings5xViewModel(DbModel model, WizardPage lastPage, bool canEdit)
        {
            _model = model;
            _canEdit = canEdit;
            _nextPage = lastPage;
        }

        public IList<OptionViewModel<AuthType>> AuthTypes
        {
            get
            {
                // The group is built lazily, so its initial selection reflects the model's value
                // at first read rather than at construction.
                if (_authTypes == null)
                {
                    _authTypes = MakeAuthOptions();
                }
                return _authTypes.Options;
            }
        }
        public bool UseSqlAuth
        {
            get
            {
                return (!_model.UseWindowsAuth);
            }
        }

        internal bool IsValid()
        {
            if (string.IsNullOrEmpty(_model.SQLServer))
            {
                return false;
            }
            if (string.IsNullOrEmpty(_model.ConfigurationDb))
            {
                return false;
            }
            if (string.IsNullOrEmpty(_model.ExecutionDb))
            {
                return false;
            }
            // With Windows authentication the login may be left empty.
            if (UseSqlAuth && string.IsNullOrEmpty(_model.Login))
            {
                return false;
            }
            return true;
        }

        private OptionsGroup<AuthType> MakeAuthOptions()
        {
            OptionsGroup<AuthType> results = new OptionsGroup<AuthType>(ChangeAuthType);
            results.AddOption("Use Windows authentication", AuthType.WindowsAuth);
            results.AddOption("Use SQL Server authentication", AuthType.SQLAuth);
            // Index 0 is Windows and index 1 is SQL, matching the order of the two AddOption calls
            // above.
            results.Options[_model.UseWindowsAuth ? 0 : 1].IsSelected = true;
            return results;
        }

        private void ChangeAuthType(AuthType value)
        {
            // Any value other than WindowsAuth, which here can only be SQLAuth, turns Windows
            // authentication off.
            _model.UseWindowsAuth = value == AuthType.WindowsAuth;
            Notify("UseSqlAuth");
        }
    }
}
