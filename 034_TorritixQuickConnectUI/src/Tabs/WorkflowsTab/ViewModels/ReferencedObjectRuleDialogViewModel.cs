/*
 * Backs a dialog that edits a referenced-object rule through three values: the reference attribute
 * on the current object, the object type it points to, and the attribute of that type to use. Each
 * value is picked in its own selection dialog, launched by a lazily created command and written
 * back through a setter that raises change notification. The constructor seeds the first two
 * values from the rule and the third from a separate argument. Validate returns false and shows a
 * warning unless all three are filled.
 */
namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    using System.Linq;
    using System.Windows.Input;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UI.BasicControls;
    using Torritix.QuickConnect.UI.BasicControls.ViewModels;
    using Torritix.QuickConnect.UI.ConfigurationManagers;
    using Torritix.QuickConnect.UI.DataContexts;
    using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;

    public class ReferencedObjectRuleDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the connector icon, the schema classes and the per-class attributes used by the
        /// selection dialogs.
        /// </summary>
        private ConnectionData _connectionContext;
        /// <summary>
        /// Attributes of the object that owns the rule. Only its object-reference attributes are
        /// offered for RefAttribute.
        /// </summary>
        private AttributeSchemaCollection _attrSchema;

        private string _refAttribute;
        private string _refObjectType;
        private string _refObjectAttribute;

        public string RefAttribute
        {
            get
            {
                return _refAttribute;
            }

            set
            {
                // No equality check is made, so assigning the same value still raises
                // notification.
                _refAttribute = value;
                this.Notify("RefAttribute");
            }
        }
        
        public string RefObjectType
        {
            get
            {
                return _refObjectType;
            }

            set
            {
                _refObjectType = value;
                this.Notify("RefObjectType");
            }
        }
        
        public string RefObjectAttribute
        {
            get
            {
                return _refObjectAttribute;
            }

            set
            {
                _refObjectAttribute = value;
                this.Notify("RefObjectAttribute");
            }
        }
        
        private ICommand _selectRefAttributeCommand;

        /// <summary>
        /// Built on first access and cached, so every binding gets the same command instance. The
        /// parameter is ignored, as in the other two commands.
        /// </summary>
        public ICommand SelectRefAttributeCommand
        {
            get
            {
                if (_selectRefAttributeCommand == null)
                {
                    _selectRefAttributeCommand = new DelegateCommand<object>(p => SelectRefAttribute());
                }

                return _selectRefAttributeCommand;
            }
        }
        
        private ICommand _selectRefObjectCommand;

        public ICommand SelectRefObjectCommand
        {
            get
            {
                if (_selectRefObjectCommand == null)
                {
                    _selectRefObjectCommand = new DelegateCommand<object>(p => SelectRefObject());
                }

                return _selectRefObjectCommand;
            }
        }
        
        private ICommand _selectRefObjectAttributeCommand;

        public ICommand SelectRefObjectAttributeCommand
        {
            get
            {
                if (_selectRefObjectAttributeCommand == null)
                {
                    _selectRefObjectAttributeCommand = new DelegateCommand<object>(
                        p => SelectRefObjectAttribute());
                }

                return _selectRefObjectAttributeCommand;
            }
        }
        
        public ReferencedObjectRuleDialogViewModel(ConnectionData connectionContext, AttributeSchemaCollection attrSchema, ReferencedObjectRule rule, string refObjectAttribute)
        {
            _connectionContext = connectionContext;
            _attrSchema = attrSchema;
            RefAttribute = rule.ReferenceAttribute;
            RefObjectType = rule.ReferencedObjectType;

            // The third value is kept only when the rule already names both a reference attribute
            // and an object type. Otherwise RefObjectAttribute stays null, so a half-filled rule
            // opens with an empty third field and fails Validate until it is picked.
            if ((!string.IsNullOrEmpty(rule.ReferenceAttribute)) && 
                (!string.IsNullOrEmpty(rule.ReferencedObjectType)))
            {
                RefObjectAttribute = refObjectAttribute;
            }
        }

        private void SelectRefAttribute()
        {
            // The initializer replaces SchemaAttributes with only the object-reference entries of
            // _attrSchema, narrowing the choices offered for RefAttribute.
            AttributesSelectionDialogViewModel avm =
                new AttributesSelectionDialogViewModel(_attrSchema)
                    {
                        SchemaAttributes = _attrSchema.Where(a => a.IsObjectReference).ToList()
                    };

            AttributesSelectionDialog asd =
                new AttributesSelectionDialog
                    {
                        PageIcon = _connectionContext.ConnectorIcon
                    };

            bool? result = CommonDialog.ShowDialog(asd, avm);

            // Only an explicit true result copies the choice. False or null leave RefAttribute
            // unchanged.
            if (result.HasValue && result.Value)
            {
                RefAttribute = avm.SelectedAttribute.Name;
            }
        }

        private void SelectRefObject()
        {
            ClassSelectionDialogViewModel csd = new ClassSelectionDialogViewModel(
                _connectionContext.ConnectorSchemaClasses);

            ClassSelectionDialog cs = new ClassSelectionDialog
            {
                PageIcon = _connectionContext.ConnectorIcon
            };

            bool? result = CommonDialog.ShowDialog(cs, csd);

            if (result.HasValue && result.Value)
            {
                RefObjectType = csd.SelectedClass.Name;
            }
        }

        private void SelectRefObjectAttribute()
        {
            // Attributes are fetched for whatever RefObjectType holds now, so changing the object
            // type first changes this list. RefObjectAttribute is not cleared when RefObjectType
            // changes, so an earlier pick can remain until reselected.
            AttributesSelectionDialogViewModel avm = new AttributesSelectionDialogViewModel(
                _connectionContext.GetAttributes(RefObjectType));

            AttributesSelectionDialog asd =
                new AttributesSelectionDialog
                    {
                        PageIcon = _connectionContext.ConnectorIcon
                    };

            bool? result = CommonDialog.ShowDialog(asd, avm);

            if (result.HasValue && result.Value)
            {
                RefObjectAttribute = avm.SelectedAttribute.Name;
            }
        }

        public override bool Validate()
        {
            // Each field is checked with string.IsNullOrEmpty. For example, RefAttribute
            // "Manager", RefObjectType "user" and RefObjectAttribute null give false and show the
            // unfilled warning.
            bool isValid = (!string.IsNullOrEmpty(_refAttribute)) &&
                           (!string.IsNullOrEmpty(_refObjectType)) &&
                           (!string.IsNullOrEmpty(_refObjectAttribute));

            if (!isValid)
            {
                ConfigurationValidator.ShowUnfilledWarning();
            }

            return isValid;
        }
    }
}
