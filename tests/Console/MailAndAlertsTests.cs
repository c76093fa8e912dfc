using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
using Xunit;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// Tools and settings (outgoing mail profiles) and the workflows tab's e-mail alerts.
    /// </summary>
    public class MailAndAlertsTests
    {
        private static AddEditMailConfigDialogViewModel ValidProfile()
        {
            return new AddEditMailConfigDialogViewModel(null)
            {
                ConfigName = "Office",
                SmtpServer = "mail.example.local",
                SenderEmail = "qc@example.local",
                UseCredentials = false
            };
        }

        [Fact]
        public void NewProfileIsSmtpAndAsksForNameServerSenderAndUser()
        {
            var vm = new AddEditMailConfigDialogViewModel(null);

            Assert.True(vm.IsAdd);
            Assert.Equal(EmailConfigType.Smtp, vm.Config.ConfigType);
            Assert.Equal(new[] { "ConfigName", "SenderEmail", "SmtpServer", "UserName" }, Sorted(vm.Errors.Keys));
            Assert.Empty(ValidProfile().Errors);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        [InlineData(65535, true)]
        [InlineData(65536, false)]
        public void PortMustBeAValidTcpPort(int port, bool valid)
        {
            var vm = ValidProfile();
            vm.SmtpPort = port;
            Assert.Equal(valid, vm["SmtpPort"] == null);
        }

        [Theory]
        [InlineData("qc@example.local", true)]
        [InlineData("qc.example.local", false)]
        [InlineData("@example.local", false)]
        [InlineData("qc@", false)]
        [InlineData("qc@a@b", false)]
        [InlineData(" qc@example.local", false)]
        public void SenderMustBeOneAddress(string sender, bool valid)
        {
            var vm = ValidProfile();
            vm.SenderEmail = sender;
            Assert.Equal(valid, vm["SenderEmail"] == null);
        }

        [Fact]
        public void CredentialsNeedAUserName()
        {
            var vm = ValidProfile();
            vm.UseCredentials = true;
            Assert.NotNull(vm["UserName"]);

            vm.UserName = "svc";
            vm.UserPassword = "secret";
            Assert.Null(vm["UserName"]);
            Assert.Equal("secret", ((EmailSmtpConfig)vm.Config.Config).UserPassword.Value);
        }

        [Theory]
        [InlineData("a@x.local", true)]
        [InlineData("a@x.local; b@y.local", true)]
        [InlineData("", false)]
        [InlineData("a@x.local; b", false)]
        public void AlertRecipientsAreSemicolonSeparatedAddresses(string recipients, bool valid)
        {
            var vm = new EmailNotificationAddDialogViewModel { Recipients = recipients };
            Assert.Equal(valid, vm["Recipients"] == null);
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("1, 3-5,", true)]
        [InlineData("", false)]
        [InlineData("1;2", false)]
        [InlineData("a-b", false)]
        public void AlertStepsAreNumbersOrRangesUnlessAllStepsNotify(string steps, bool valid)
        {
            var vm = new EmailNotificationAddDialogViewModel(new EmailNotificationEventConfig()) { NotifyAllSteps = false, NotificationSteps = steps };
            Assert.False(vm.IsAdd);
            Assert.Equal(valid, vm["NotificationSteps"] == null);

            vm.NotifyAllSteps = true;
            Assert.Null(vm["NotificationSteps"]);
        }

        private static string[] Sorted(System.Collections.Generic.IEnumerable<string> keys)
        {
            var list = new System.Collections.Generic.List<string>(keys);
            list.Sort(System.StringComparer.Ordinal);
            return list.ToArray();
        }
    }
}
