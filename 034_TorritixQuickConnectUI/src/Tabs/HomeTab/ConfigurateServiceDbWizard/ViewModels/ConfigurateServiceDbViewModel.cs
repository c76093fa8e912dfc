/*
 * Offers three ways to set up the service databases and rebuilds the chain of wizard pages that
 * follow the selected one. The DbOptions getter builds the option list lazily and passes
 * ReconfigureWizard as the callback for a selection. Each time that callback runs, it creates new
 * pages and links them in both directions, then publishes the first page through NextPage. Every
 * page view model it creates gets the same Model instance, so values entered on one page are
 * visible to the view models of the pages after it.
 */
namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels
{
    using System.Collections.Generic;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages;
    using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
    using Torritix.QuickConnect.UI.UICommon.Wizard;
    using DbOption = Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models.DbOption;

    /// <summary>
    /// View model of the <see cref="ConfigurateServiceDbPage"/>
    /// </summary>
    internal class ConfigurateServiceDbViewModel
        : ViewModelBase
    {
        WizardPage nextPage;
        OptionsGroup<DbOption> dbOptions;
        DbOption activeOption;
        /// <summary>
        /// Created once per view model and never replaced, so switching between options keeps
        /// values already typed into the shared model.
        /// </summary>
        private Model model = new Model();
        private WizardPage parentView;

        /// <summary>
        /// Prepares a new instance of the <see cref="ConfigurateServiceDbViewModel"/> class.
        /// </summary>
        /// <param name="pageView">The page view.</param>
        public ConfigurateServiceDbViewModel(WizardPage pageView)
        {
            parentView = pageView;
        }

        /// <summary>
        /// Gets or sets the next page.
        /// </summary>
        /// <value>The next page.</value>
        public WizardPage NextPage
        {
            get
            {
                return nextPage;
            }

            set
            {
                nextPage = value;
                Notify("NextPage");
            }
        }

        /// <summary>
        /// Gets the DB options.
        /// </summary>
        /// <value>The DB options.</value>
        public IList<OptionViewModel<DbOption>> DbOptions
        {
            get
            {
                // The options group is built on the first read only, so later reads return the
                // same option list and do not re-register the callback.
                if (dbOptions == null)
                {
                    dbOptions = MakeDbOptions();
                }

                return dbOptions.Options;
            }
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public Model Model
        {
            get { return model; }
        }

        /// <summary>
        /// Set only at the end of ReconfigureWizard, so it reflects the option most recently
        /// handled there.
        /// </summary>
        public DbOption ActiveDbOption
        {
            get { return activeOption; }
        }

        /// <summary>
        /// Makes the DB options.
        /// </summary>
        /// <returns>OptionsGroup of DbOption.</returns>
        private OptionsGroup<DbOption> MakeDbOptions()
        {
            // ReconfigureWizard is handed to the group here, which is how a selection reaches the
            // page rebuilding below.
            var options = new OptionsGroup<DbOption>(ReconfigureWizard);
            options.AddOption("Create a new configuration",
                "Allows you to specify new SQL Server databases for storing the configuration settings of this Quick Connect Sync Engine instance, and then configure this instance from scratch.", DbOption.NewDb);
            options.AddOption(
                "Share an existing configuration",
                "Allows you to share existing configuration between two or more Quick Connect Sync Engine instances. You need to supply the configuration profile file that holds information about the configuration you want to share.", DbOption.JoinDb);
            options.AddOption("Use an abandoned configuration",
                "Allows you to use configuration settings stored in SQL Server databases that are no longer in use by any Quick Connect Sync Engine instance.", DbOption.TakeDb);

            // Marks the first entry, NewDb, as selected by default.
            options.Options[0].IsSelected = true;

            return options;
        }

        /// <summary>
        /// Reconfigures the wizard.
        /// </summary>
        /// <param name="option">The option that was selected.</param>
        private void ReconfigureWizard(DbOption option)
        {
            // Each branch builds fresh page instances, so a previously built chain is dropped.
            // parentView is always the Back target of the first page in the new chain.
            if (option == DbOption.NewDb)
            {
                var specifySqlSettingsPage = new SpecifySqlSettingsPage();
                specifySqlSettingsPage.DataContext = new SpecifySqlSettingsViewModel(model);
                specifySqlSettingsPage.PreviousPage = parentView;

                var codeFilePage = new CodeFilePage();
                codeFilePage.DataContext = new CodeFileViewModel(model);
                codeFilePage.PreviousPage = specifySqlSettingsPage;

                // For NewDb, the SQL settings page comes first and the code file page second.
                // Leaving that second page runs SaveCodeFile, which writes a new shared key into
                // the model.
                specifySqlSettingsPage.NextPage = codeFilePage;
                NextPage = specifySqlSettingsPage;
            }
            else if (option == DbOption.JoinDb)
            {
                var useExistingCodeFilePage = new SelectCodeFilePage();
                useExistingCodeFilePage.DataContext = new SelectCodeFileViewModel(model);
                useExistingCodeFilePage.PreviousPage = parentView;

                var specifySqlSettingsPage = new SpecifySqlSettingsPage();
                var vm = new SpecifySqlSettingsViewModel(model);
                // For JoinDb, the code file is selected before the SQL settings, and the server
                // name cannot be changed on the settings page.
                vm.CanChangeSqlServer = false;
                specifySqlSettingsPage.DataContext = vm;
                specifySqlSettingsPage.PreviousPage = useExistingCodeFilePage;

                useExistingCodeFilePage.NextPage = specifySqlSettingsPage;
                NextPage = useExistingCodeFilePage;
            }
            else if (option == DbOption.TakeDb)
            {
                // For TakeDb, this method links only one page and never sets that page's NextPage.
                // Unlike the other pages, its view model also receives the page itself.
                var codeFileAvailabilitypage = new CodeFileAvailabilityPage();
                codeFileAvailabilitypage.DataContext = new CodeFileAvailabilityViewModel(codeFileAvailabilitypage, model);
                codeFileAvailabilitypage.PreviousPage = parentView;

                NextPage = codeFileAvailabilitypage;
            }
            else
            {
                // Any other option value leaves the wizard with no next page.
                NextPage = null;
            }

            // Recorded for every option, including one that matched no branch.
            activeOption = option;
        }
    }
}
