using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Helpers around extensions: their settings pages, the rule lists that offer them, and the
    /// handlers a connection runs.
    /// </summary>
    public static class ExtensionsHelper
    {
        /// <summary>
        /// Index of the entry with the rule's type, -1 when the list has none.
        /// </summary>
        public static int FindIndexByRuleType(IList<ValueGenerationRule> rules, ValueGenerationRule rule)
        {
            if (rules == null || rule == null)
            {
                return -1;
            }

            for (int i = 0; i < rules.Count; i++)
            {
                if (rules[i] != null && rules[i].RuleType == rule.RuleType)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Shows the extension's settings pages, one tab each. Returns true when the user confirms
        /// them; an extension without pages has nothing to confirm.
        /// </summary>
        public static bool ShowExtensionUI(IExtensionAdapter extension)
        {
            var pages = extension.GetUIPages();
            if (pages == null || pages.Count == 0)
            {
                return true;
            }

            var viewModel = new MultiTabEditPageViewModel();
            foreach (QcExtensionPage page in pages)
            {
                var host = new ExtensionPageHost(page);
                viewModel.TabPages.Add(page.EditPageTitle ?? extension.Name, host);
                if (viewModel.SelectedTabPage == null)
                {
                    viewModel.SelectedTabPage = host;
                }
            }

            return CommonDialog.ShowDialog(new MultiTabEditPage(), viewModel) == true;
        }

        /// <summary>
        /// True when the connection has an enabled handler run at the given point for one of the
        /// given methods.
        /// </summary>
        public static bool ConnectionHasHandler(Connection connection, HandlingMethodsSeq sequence, params HandlingMethods[] methods)
        {
            return connection != null && connection.ExtensionHandlers.Any(h =>
                h.IsEnabled && h.HandlingMethodSeq == sequence && methods.Contains(h.HandlingMethod));
        }
    }
}
