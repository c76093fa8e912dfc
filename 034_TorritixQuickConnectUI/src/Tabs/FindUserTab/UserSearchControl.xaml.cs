namespace Torritix.QuickConnect.UI.Tabs.FindUserTab
{
    using System.Windows;
    using System.Windows.Controls;

    using Torritix.QuickConnect.UI.Tabs.FindUserTab.ViewModels;

    /// <summary>
    /// Interaction logic for UserSearchControl.xaml
    /// </summary>
    public partial class UserSearchControl : UserControl
    {
        #region Property Backing Fields

        /// <summary>
        /// Registered as an attached property with this control as owner, so markup can set it;
        /// every change, including the first set, runs UserClickActionChanged to push the value to
        /// the view model.
        /// </summary>
        public static DependencyProperty UserClickActionProperty = DependencyProperty.RegisterAttached(
            "UserClickAction",
            typeof(UserClickAction),
            typeof(UserSearchControl),
            new PropertyMetadata(new PropertyChangedCallback(UserClickActionChanged)));

        #endregion
        #region Public Properties

        /// <summary>
        /// Wrapper over UserClickActionProperty; setting it here triggers the same change callback.
        /// </summary>
        public UserClickAction UserClickAction
        {
            get
            {
                return (UserClickAction)GetValue(UserClickActionProperty);
            }
            set
            {
                this.SetValue(UserClickActionProperty, value);
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Called when the UserClickAction property changes
        /// Sets related properties to their property in the viewmodel
        /// </summary>
        /// <param name="obj">
        /// Required parameter needed for DependencyProperty callbacks
        /// </param>
        /// <param name="args">
        /// Required parameter needed for DependencyProperty callbacks
        /// </param>
        private static void UserClickActionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var page = (obj as UserSearchControl);
            if (page == null)
            {
                return;
            }

            // Only a UserSearchControlViewModel DataContext receives the value; if the DataContext
            // is null or another type, the change is dropped, and a DataContext assigned later
            // does not get it.
            var viewModel = page.DataContext as UserSearchControlViewModel;
            if (viewModel != null)
            {
                // The cast assumes NewValue is a UserClickAction, which the registered property
                // type enforces.
                var uca = (UserClickAction)args.NewValue;
                viewModel.UserClickAction = uca;
            }
        }

        #endregion

        #region Constructors and Destructors

        public UserSearchControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
