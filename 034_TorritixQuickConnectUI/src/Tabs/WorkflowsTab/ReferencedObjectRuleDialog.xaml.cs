/*
 * Dialog page for a referenced-object rule. It keeps the ReferencedObjectRuleDialogViewModel taken
 * from its DataContext, re-read on every DataContext change, and delegates Validate to it.
 */
namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    using System.Windows;
    using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
    using Torritix.QuickConnect.UI.UICommon;

    public partial class ReferencedObjectRuleDialog : DialogPage
    {
        /// <summary>
        /// Registered as a dependency property so the description can be set or bound from XAML. No
        /// default metadata is given, so it starts as null.
        /// </summary>
        public static readonly DependencyProperty ObjectAttributeDescriptionProperty =
            DependencyProperty.Register(
            "ObjectAttributeDescription",
            typeof(string),
            typeof(ReferencedObjectRuleDialog));

        private ReferencedObjectRuleDialogViewModel _vm;

        public string ObjectAttributeDescription
        {
            get { return (string)GetValue(ObjectAttributeDescriptionProperty); }
            set { SetValue(ObjectAttributeDescriptionProperty, value); }
        }

        public ReferencedObjectRuleDialog()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => { _vm = DataContext as ReferencedObjectRuleDialogViewModel; };
        }        

        public override bool Validate()
        {
            return _vm.Validate();
        }
    }
}
