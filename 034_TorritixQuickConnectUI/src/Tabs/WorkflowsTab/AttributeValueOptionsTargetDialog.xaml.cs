using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Chooses how a rule writes a multi-valued target attribute: replace, add or remove values.
    /// </summary>
    public partial class AttributeValueOptionsTargetDialog : DialogPage
    {
        public AttributeValueOptionsTargetDialog()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                rbAdd.IsChecked = OperationType == QcAttributeOperation.Add;
                rbDelete.IsChecked = OperationType == QcAttributeOperation.Delete;
                rbReplace.IsChecked = OperationType == QcAttributeOperation.Replace;
            };
        }

        public bool IsTargetMultiValueAttribute { get; set; }

        public QcAttributeOperation OperationType { get; set; }

        public override bool Validate()
        {
            OperationType = rbAdd.IsChecked == true ? QcAttributeOperation.Add
                : rbDelete.IsChecked == true ? QcAttributeOperation.Delete
                : QcAttributeOperation.Replace;
            return true;
        }
    }
}
