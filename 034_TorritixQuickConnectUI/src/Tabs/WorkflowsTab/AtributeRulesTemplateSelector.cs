using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Selects data templates for source or destination part of the attribute mapping rule editor dialog.
    /// </summary>
    internal class AtributeRulesTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        ///  data template for source part
        ///  </summary>
        private DataTemplate _srcPartTemplate;

        /// <summary>
        ///  data template for destination part
        ///  </summary>
        private DataTemplate _dstPartTemplate;

        /// <summary>
        ///  whether the edited rule part is source part
        ///  </summary>
        private bool _isSourcePart;

        /// <summary>
        /// Gets or sets the data template for source part.
        /// </summary>
        /// <value>
        /// The source part template.
        /// </value>
        public DataTemplate SrcPartTemplate
        {
            get { return _srcPartTemplate; } set { _srcPartTemplate = value; }
        }

        /// <summary>
        /// Gets or sets the data template for destination part.
        /// </summary>
        /// <value>
        /// The destination part template.
        /// </value>
        public DataTemplate DstPartTemplate
        {
            get { return _dstPartTemplate; } set { _dstPartTemplate = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the edited rule part is source or destination part.
        /// </summary>
        /// <value>
        ///   <c>true</c> if source part is edited; otherwise, <c>false</c>.
        /// </value>
        public bool IsSourcePart
        {
            get { return _isSourcePart; } set { _isSourcePart = value; }
        }

        /// <summary>
        /// selects the template based on the viewmodel class
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        /// <returns>Data Template</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is AttributeGenerationRule)
            {
                AttributeGenerationRule rule = item as AttributeGenerationRule;
                // A reverse sync rule swaps the roles of its parts, so a reverse rule's
                // destination part gets the source template and its source part gets the
                // destination template.
                if (!_isSourcePart)
                {
                    return !rule.IsReverseSyncRule ? _dstPartTemplate : _srcPartTemplate;
                }
                return !rule.IsReverseSyncRule ? _srcPartTemplate : _dstPartTemplate;
            }
            // Items that are not attribute generation rules get no template from this selector.
            return null;
        }
    }
}
