/*
 * Maps the yes/no answer to "do you have a code file" onto the wizard pages that follow this one.
 * Both answer properties read the model's OverrideSharedKey flag, one of them inverted, so they
 * can never disagree. A setter acts only when it gets true while the flag holds the other answer.
 * It then flips the flag, rebuilds the following pages and announces both properties.
 * ReconfigureWizard makes fresh pages and view models on every call, links them through
 * PreviousPage and NextPage, and publishes the first of them through NextPage. The
 * SelectCodeFileViewModel held here works on the same model.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels
{    
    /// <summary>
    /// Decide is user has code file or not base on this page should be selected next page 
    /// code file selection or db connection and authentication
    /// </summary>    
    internal class CodeFileAvailabilityViewModel : ViewModelBase
    {
        private readonly Model model;

        /// <summary>
        /// First page after this one; both branches of ReconfigureWizard set it to a new SQL
        /// settings page.
        /// </summary>
        private WizardPage nextPage;
        private SelectCodeFileViewModel selectCodeFileViewModel;
        /// <summary>
        /// The page that owns this view model; each rebuilt SQL settings page gets it as its
        /// PreviousPage.
        /// </summary>
        private WizardPage parentView;

        public CodeFileAvailabilityViewModel(WizardPage pageView, Model model)
        {
            parentView = pageView;
            this.model = model;

            selectCodeFileViewModel = new SelectCodeFileViewModel(model);

            IHaveCodeFileChecked = !this.model.OverrideSharedKey;

            // Builds the first chain for the answer already in the model, because the setters
            // rebuild only when the answer changes.
            ReconfigureWizard(this.model.OverrideSharedKey);
        }

        public WizardPage NextPage
        {
            get { return nextPage; }
            set { nextPage = value; Notify("NextPage"); }
        }

        public bool IHaveCodeFileChecked
        {
            get { return !model.OverrideSharedKey; }
            set
            {                
                // Passing false is ignored, so an answer is cleared only by choosing the other
                // one. Example: with the flag true, passing true sets it false and rebuilds with
                // the SQL settings page alone.
                if (value && model.OverrideSharedKey)
                {
                    model.OverrideSharedKey = false;
                    ReconfigureWizard(false);

                    Notify("IHaveCodeFileChecked");
                    Notify("IDoNotHaveCodeFileChecked");
               }
            }
        }

        public bool IDoNotHaveCodeFileChecked
        {
            get { return model.OverrideSharedKey; }
            set
            {
                if (value && !model.OverrideSharedKey)
                {
                    model.OverrideSharedKey = true;
                    ReconfigureWizard(true);

                    Notify("IHaveCodeFileChecked");
                    Notify("IDoNotHaveCodeFileChecked");
                }
            }
        }

        public SelectCodeFileViewModel SelectCodeFileViewModel
        {
            get { return selectCodeFileViewModel; }
        }

        /// <summary>
        /// Pages are rebuilt rather than reused, so values typed on a dropped page survive only
        /// through the shared model they were written to.
        /// </summary>
        private void ReconfigureWizard(bool overrideSharedKey)
        {
            if (!overrideSharedKey)
            {
                // User has code file. Wizard pages are CodeFileAvailabilityPage, SpecifySqlSettingsPage

                var specifySqlSettingsPage = new SpecifySqlSettingsPage();
                var specifySqlSettings = new SpecifySqlSettingsViewModel(model);
                // The server field is locked in this branch. CanChangeSqlServer raises no change
                // notification, so it is set before the page gets its DataContext.
                specifySqlSettings.CanChangeSqlServer = false;
                specifySqlSettingsPage.DataContext = specifySqlSettings;                
                specifySqlSettingsPage.PreviousPage = parentView;
                
                // The SQL settings page gets no NextPage here, so it is the last page.
                NextPage = specifySqlSettingsPage;
            }
            else
            {
                // User doesnt have code file. Wizard pages are CodeFileAvailabilityPage, SpecifySqlSettingsPage, CodeFilePage

                var specifySqlSettingsPage = new SpecifySqlSettingsPage();
                var specifySqlSettings = new SpecifySqlSettingsViewModel(model);
                specifySqlSettingsPage.DataContext = specifySqlSettings;
                specifySqlSettingsPage.PreviousPage = parentView;

                var codeFilePage = new CodeFilePage();
                var codeFile = new CodeFileViewModel(model);
                codeFilePage.DataContext = codeFile;
                codeFilePage.PreviousPage = specifySqlSettingsPage;
                
                // Without a code file the order is SQL settings, then the code file page, linked
                // in both directions.
                specifySqlSettingsPage.NextPage = codeFilePage;

                NextPage = specifySqlSettingsPage;
            }
        }
    }
}
