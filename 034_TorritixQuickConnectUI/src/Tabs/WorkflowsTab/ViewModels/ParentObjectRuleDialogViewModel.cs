/*
 * Backs the dialog that edits a parent-container rule for one connection. The dialog holds a
 * parent object type and a reference attribute on that type. Two lazily created commands open a
 * class picker over the connector's schema classes and an attribute picker over the chosen type's
 * attributes. Each picker writes its choice into the matching property only when the dialog
 * returns true. Nothing here writes the values back to the rule.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.ServiceModel;
using System.Windows.Input;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.DataContexts;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    public class ParentObjectRuleDialogViewModel : ViewModelBase
    {
        private readonly ConnectionData _connectionContext;

        private string _parentObjectAttribute;

        private string _parentObjectType;

        private ICommand _selectRefObjectAttributeCommand;

        private ICommand _selectRefObjectCommand;

        /// <summary>
        /// The rule only supplies the starting type. The attribute passed in is shown only when the
        /// rule already names a parent type, so a new rule starts with both fields empty.
        /// </summary>
        public ParentObjectRuleDialogViewModel(ConnectionData connectionContext, ParentContainerRule rule, string refObjectAttribute)
        {
            _connectionContext = connectionContext;

            ParentObjectType = rule.ParentContainerType;
            if (!string.IsNullOrEmpty(rule.ParentContainerType))
            {
                ParentObjectAttribute = refObjectAttribute;
            }
        }

        public string ParentObjectType
        {
            get { return _parentObjectType; }
            set
            {
                _parentObjectType = value;
                Notify("ParentObjectType");
            }
        }

        public string ParentObjectAttribute
        {
            get { return _parentObjectAttribute; }
            set
            {
                _parentObjectAttribute = value;
                Notify("ParentObjectAttribute");
            }
        }

        /// <summary>
        /// The command is created on first read and cached, so every binding gets the same
        /// instance. Its parameter is ignored.
        /// </summary>
        public ICommand SelectParentObjectCommand
        {
            get
            {
                if (_selectRefObjectCommand == null)
                {
                    _selectRefObjectCommand = new DelegateCommand<object>(p =>
                        {
                            SelectParentObject();
                        });
                }
                return _selectRefObjectCommand;
            }
        }

        public ICommand SelectParentObjectAttributeCommand
        {
            get
            {
                if (_selectRefObjectAttributeCommand == null)
                {
                    _selectRefObjectAttributeCommand = new DelegateCommand<object>(p =>
                        {
                            SelectParentObjectAttribute();
                        });
                }
                return _selectRefObjectAttributeCommand;
            }
        }

        private void SelectParentObject()
        {
            // Uses the connection's schema classes as is. For a side with no connector this
            // collection is null.
            var viewModel = new ClassSelectionDialogViewModel(_connectionContext.ConnectorSchemaClasses);
            var dialog = new ClassSelectionDialog {PageIcon = _connectionContext.ConnectorIcon};

            if (CommonDialog.ShowDialog(dialog, viewModel) == true)
            {
                ParentObjectType = viewModel.SelectedClass.Name;
            }
        }

        private void SelectParentObjectAttribute()
        {
            // Lists the attributes of the currently chosen parent type. When no type is chosen,
            // GetAttributes returns null before it contacts the connector.
            var viewModel = new AttributesSelectionDialogViewModel(_connectionContext.GetAttributes(ParentObjectType));
            var dialog = new AttributesSelectionDialog { PageIcon = _connectionContext.ConnectorIcon };

            if (CommonDialog.ShowDialog(dialog, viewModel) == true)
            {
                ParentObjectAttribute = viewModel.SelectedAttribute.Name;
            }
        }

        /// <summary>
        /// Both the type and the attribute must be non-empty. If either is empty, a shared warning
        /// is shown and false is returned.
        /// </summary>
        public override bool Validate()
        {
            var retVal = !(string.IsNullOrEmpty(_parentObjectType) || string.IsNullOrEmpty(_parentObjectAttribute));
            if (!retVal)
            {
                ConfigurationValidator.ShowUnfilledWarning();
            }

            return retVal;
        }
    }
}
