/*
 * A home-tab task entry that opens the database connection wizard. Its command builds the wizard
 * page and its view model, wraps them in a navigation wizard and navigates to it. The wizard's
 * completion callback gets whether Finish was pressed. On Finish,
 * ConfigurateServiceDbActionFactory turns the chosen database option and the model into an action,
 * whose Apply runs under LongOperation.Process with a splash control.
 */
using System.Windows.Input;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ViewModels
{
    internal class ConfigurateServiceDbTaskViewModel : IMyTaskViewModel
    {        
        private const string taskName = "Connect to SQL task name";

        private ICommand newServiceDbConfigurationCommand;

        public ICommand NewServiceDbConfigurationCommand
        {
            get
            {
                // Created once and reused; the command parameter is ignored.
                if (newServiceDbConfigurationCommand == null)
                {
                    newServiceDbConfigurationCommand = new DelegateCommand<object>(
                        o =>
                        {
                            OpenWizard();
                        });
                }

                return newServiceDbConfigurationCommand;
            }
        }

        public string Name
        {
            get { return taskName; }
        }

        public bool IsActive
        {
            get { return true; }
        }


        private void OpenWizard()
        {
            var configurateServiceDbPage = new ConfigurateServiceDbPage();
            var configurateServiceDbVM = new ConfigurateServiceDbViewModel(configurateServiceDbPage);

            var wizard = NavigationWizard.CreateContentWizard(
                configurateServiceDbPage,
                configurateServiceDbVM,
                "Connect to SQL title", isFinishPressed =>
                {
                    // The finally block sends navigation back on Cancel, on Finish, and when
                    // applying the action throws.
                    try
                    {
                        if (isFinishPressed)
                        {
                            LongOperation.Process(ConfigurateServiceDbActionFactory.Create(
                                    configurateServiceDbVM.ActiveDbOption, 
                                    configurateServiceDbVM.Model).Apply,
                                    new SplashControl());
                        }
                    }
                    finally
                    {
                        NavigationHost.GoBack();
                    }
                });
            
            NavigationHost.GotoPage(wizard);
        }
    }
}
