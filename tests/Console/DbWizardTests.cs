using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;
using Xunit;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// Home tab: the SQL settings page of the service database wizard.
    /// </summary>
    public class DbWizardTests
    {
        [Fact]
        public void SingleDatabaseKeepsHistoryInTheConfigurationDatabase()
        {
            var model = new Model { UseWindowsAuth = true };
            var vm = new SpecifySqlSettingsViewModel(model) { SQLServer = "sql01", UseSeparateExecutionDb = false };
            vm.ConfigurationDb = "QC";

            Assert.Equal("QC", model.ExecutionDb);
            Assert.True(vm.IsValid());
        }

        [Fact]
        public void SeparateHistoryDatabaseMustBeNamed()
        {
            var model = new Model { UseWindowsAuth = true };
            var vm = new SpecifySqlSettingsViewModel(model) { SQLServer = "sql01", ConfigurationDb = "QC" };
            vm.UseSeparateExecutionDb = true;
            vm.ExecutionDb = string.Empty;
            Assert.False(vm.IsValid());

            vm.ExecutionDb = "QCLog";
            Assert.True(vm.IsValid());
            Assert.Equal("QCLog", model.ExecutionDb);
        }

        [Fact]
        public void SqlAuthenticationNeedsALogin()
        {
            var model = new Model { UseWindowsAuth = false };
            var vm = new SpecifySqlSettingsViewModel(model) { SQLServer = "sql01", ConfigurationDb = "QC" };
            Assert.False(vm.IsValid());

            vm.Login = "sa";
            Assert.True(vm.IsValid());
        }
    }
}
