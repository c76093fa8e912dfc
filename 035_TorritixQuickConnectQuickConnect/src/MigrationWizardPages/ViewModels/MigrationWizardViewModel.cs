/*
 * Holds the state that the import wizard pages share around one MigrationContext. Its properties
 * forward the migration source, target service and sync-history choice to that context and raise
 * change notifications. InitialNextPage builds the code-file page that follows the first page,
 * caches it for each migration source, and wires it to this view model and a new progress page.
 * ApplyDbSettings copies the old database settings into the context after the user enters them,
 * and FillCurrentDbSettings stores the new database configs.
 */
using System.Collections.Generic;
using System.Windows;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x.ViewModels;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.Migration;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels
{
    public class MigrationWizardViewModel : Notifier
    {
        /// <summary>
        /// Cache keyed by source, so switching back to an earlier source reuses its page and that
        /// page's view model instead of building new ones.
        /// </summary>
        private Dictionary<MigrationSources, WizardPage> _initialNextPages = new Dictionary<MigrationSources, WizardPage>();
        private MigrationContext _migrationContext;
        private DbModel _oldDbSettings = new DbModel();

        public WizardPage InitialNextPage
        {
            get
            {
                // Built on the first read for the current source; later reads for that source
                // return the cached page.
                if (!_initialNextPages.ContainsKey(MigrationSource))
                {
                    WizardPage initialNextPage = null;
                    // Each page built here gets its own progress page. It is bound to the same
                    // MigrationContext and passed to the code-file view model.
                    var migrationProcessPage = new PageLast_MigrationProcess();
                    migrationProcessPage.DataContext = new PageLast_MigrationProcessViewModel(MigrationContext, migrationProcessPage.Dispatcher);
                    // A source not listed below leaves initialNextPage null, and that null is
                    // cached and returned for the source.
                    switch (MigrationSource)
                    {
                        case MigrationSources.QC50:
                        case MigrationSources.QC51:
                        case MigrationSources.QC52:
                        case MigrationSources.QC53:
                            initialNextPage = new CodeFileAvailabilityPage() { DataContext = new CodeFileAvailability5xViewModel(this, migrationProcessPage) };
                            break;

                        case MigrationSources.QC54:
                            initialNextPage = new CodeFileAvailability54Page() { DataContext = new CodeFileAvailability54ViewModel(this, migrationProcessPage) };
                            break;
                    }
                    _initialNextPages.Add(MigrationSource, initialNextPage);
                }
                return _initialNextPages[MigrationSource];
            }
        }

        public MigrationContext MigrationContext { get { return _migrationContext; } }
        public DbModel OldDbSettings { get { return _oldDbSettings; } }

        public bool ToMigrateSyncHistory
        {
            // Reads through to the context that the constructor creates, so this is available
            // right after construction.
            get { return _migrationContext.MigrateSyncHistory; }
            set
            {
                _migrationContext.MigrateSyncHistory = value;
                Notify("ToMigrateSyncHistory");
            }
        }
        public ServiceInstanceInfo ServiceInfo
        {
            get { return _migrationContext.TargetServiceInfo; }
            set
            {
                _migrationContext.TargetServiceInfo = value;
                Notify("ServiceInfo");
            }
        }

        public MigrationSources MigrationSource
        {
            get { return _migrationContext.MigrationSource; }
            set
            {
                _migrationContext.MigrationSource = value;
                Notify("MigrationSource");
                // InitialNextPage depends on the source, so bindings to it are told to re-read as
                // well.
                Notify("InitialNextPage");
            }
        }

        public MigrationWizardViewModel()
        {
            _migrationContext = new MigrationContext();
        }

        public void ApplyDbSettings()
        {
            // Example: with UseWindowsAuth true, IntegratedSecurity is 1 and UserId and
            // ClearTextPassword are null. With it false, IntegratedSecurity is 0 and the entered
            // Login and Password are used.
            _migrationContext.OldConfigurationDbConfig =
                new DbConfig()
                {
                    Database = _oldDbSettings.ConfigurationDb,
                    DataSource = _oldDbSettings.SQLServer,
                    IntegratedSecurity = _oldDbSettings.UseWindowsAuth ? 1 : 0,
                    UserId = _oldDbSettings.UseWindowsAuth ? null : _oldDbSettings.Login,
                    ClearTextPassword = _oldDbSettings.UseWindowsAuth ? null : _oldDbSettings.Password,
                };

            // Uses the same server and credentials as the configuration database; only the
            // database name differs.
            _migrationContext.OldExecutionDbConfig =
                new DbConfig()
                {
                    Database = _oldDbSettings.ExecutionDb,
                    DataSource = _oldDbSettings.SQLServer,
                    IntegratedSecurity = _oldDbSettings.UseWindowsAuth ? 1 : 0,
                    UserId = _oldDbSettings.UseWindowsAuth ? null : _oldDbSettings.Login,
                    ClearTextPassword = _oldDbSettings.UseWindowsAuth ? null : _oldDbSettings.Password,
                };

            _migrationContext.SharedKey = _oldDbSettings.SharedKey;
        }

        /// <summary>
        /// Stores the given configs directly without any checks.
        /// </summary>
        public void FillCurrentDbSettings(DbConfig config, DbConfig exec)
        {
            _migrationContext.NewConfigurationDbConfig = config;
            _migrationContext.NewExecutionDbConfig = exec;
        }
    }
}
