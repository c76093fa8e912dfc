namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;

    /// <summary>
    /// Interaction logic for SelectCodeFileControl.xaml
    /// </summary>
    public partial class SelectCodeFileControl : UserControl
    {
        /// <summary>
        /// Prepares a new instance of the <see cref="SelectCodeFileControl"/> class.
        /// </summary>
        public SelectCodeFileControl()
        {
            InitializeComponent();
            // The password is copied into SelectCodeFileViewModel on every change because
            // PasswordBox.Password cannot be bound.
            codeFilePasswordBox.PasswordChanged += (o, e) => UpdateCodeFilePassword();
        }

        private void UpdateCodeFilePassword()
        {
            this.ExecuteViewModelAction<SelectCodeFileViewModel, string>(vm => vm.CodeFilePassword = codeFilePasswordBox.Password);
        }
    }
}
