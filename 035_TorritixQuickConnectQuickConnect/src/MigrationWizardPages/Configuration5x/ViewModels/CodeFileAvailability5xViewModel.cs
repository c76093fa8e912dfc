/*
 * View model for the 5.x code-file-availability page. It shares the wizard's old database settings
 * model with its nested SelectCodeFileViewModel. The checkbox is stored as the inverse of the
 * model's OverrideSharedKey, and each toggle notifies both the checkbox and NextPage. NextPage
 * lazily creates and caches one SpecifySqlSettings5xPage per flag value. Each cached page leads to
 * the lastPage supplied at construction.
 */
using System.Windows;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using System.Collections.Generic;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x.ViewModels
{
    class CodeFileAvailability5xViewModel : ViewModelBase
    {
        #region fields

        private WizardPage _lastPage;
        private MigrationWizardViewModel _vm;
        private DbModel _model;
        /// <summary>
        /// Holds at most two pages, one for each OverrideSharedKey value, so switching the choice
        /// back restores the earlier page.
        /// </summary>
        private Dictionary<bool, WizardPage> _nextPages = new Dictionary<bool, WizardPage>();
        private SelectCodeFileViewModel _selectCodeFileViewModel;

        #endregion fields

        #region constructors

        public CodeFileAvailability5xViewModel(MigrationWizardViewModel vm, WizardPage lastPage)
        {
            _vm = vm;
            _model = _vm.OldDbSettings;
            _lastPage = lastPage;
            _selectCodeFileViewModel = new SelectCodeFileViewModel(_model);
            // Self-assignment: the model value is unchanged, but the setter raises its
            // notifications once at construction.
            IsCodeFileChecked = !_model.OverrideSharedKey;
        }

        #endregion constructors

        #region properies

        public WizardPage NextPage
        {
            get
            {
                var overrideSharedKey = _model.OverrideSharedKey;
                if (!_nextPages.ContainsKey(overrideSharedKey))
                {
                    // The current flag value is passed to the SQL settings view model, so the two
                    // cached pages differ only in that flag.
                    var overrideKeyVM = new SpecifySqlSettings5xViewModel(_model, _lastPage, overrideSharedKey);
                    WizardPage overrideKeyPage = new SpecifySqlSettings5xPage(_vm) { DataContext = overrideKeyVM };
                    _nextPages.Add(overrideSharedKey, overrideKeyPage);
                }
                // Repeated calls with the same flag return the same page instance.
                return _nextPages[overrideSharedKey];
            }
        }

        public bool IsCodeFileChecked
        {
            get { return !_model.OverrideSharedKey; }
            set
            {
                // Checked means the shared key is not overridden. Unchecking sets
                // OverrideSharedKey to true.
                _model.OverrideSharedKey = !value;
                this.Notify("IsCodeFileChecked");
                this.Notify("NextPage");
            }
        }

        public SelectCodeFileViewModel SelectCodeFileViewModel { get { return _selectCodeFileViewModel; } }

        #endregion properies
    }
}
