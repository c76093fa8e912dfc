/*
 * Wraps source pages in WizardPage objects and links them, in order, into a chain. Each wrapper's
 * DataReady is bound two-way to its source page, and Description and PageTitle one-way. This lets
 * the wizard read readiness and titles from the wrapped page.
 */
using System.Collections.Generic;

using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.UICommon.Wizard
{
    public class WizardPageFactory
    {
        public static IList<WizardPage> CreatePages(IEnumerable<ConnectorPage> source)
        {
            // Every ConnectorPage must be castable to SimpleDialogPage; Cast throws
            // InvalidCastException during enumeration otherwise.
            return CreatePages(source.Cast<SimpleDialogPage>());

        }
        /// <summary>
        /// An empty source gives an empty list. The first page gets no PreviousPage and the last no
        /// NextPage, and setting each NextPage also sets the back link through WizardPage's change
        /// callback.
        /// </summary>
        public static IList<WizardPage> CreatePages(IEnumerable<SimpleDialogPage> source)
        {
            List<WizardPage> pages = new List<WizardPage>();
            WizardPage previousWizardPage = null;

            foreach (SimpleDialogPage page in source)
            {
                WizardPage wpage = GetWizardPage(page);
                pages.Add(wpage);
                if (previousWizardPage != null)
                {
                    previousWizardPage.NextPage = wpage;
                }
                previousWizardPage = wpage;
            }
            return pages;
        }

        public static WizardPage GetWizardPage(SimpleDialogPage srcPage)
        {
            WizardPage page;

            // The outer scroll settings are copied once rather than bound, so later changes on the
            // source page do not reach the wrapper.
            page = new WizardPage() {
                Content = srcPage,
                HorizontalOuterScroll = srcPage.HorizontalOuterScroll,
                VerticalOuterScroll = srcPage.VerticalOuterScroll
            };

            // The two-way binding lets readiness changes flow in both directions between the
            // wrapper and the source page.
            Binding binding = new Binding("DataReady")
            {
                Mode = BindingMode.TwoWay,
                Source = srcPage
            };
            page.SetBinding(SimpleDialogPage.DataReadyProperty, binding);

            binding = new Binding("Description")
            {
                Mode = BindingMode.OneWay,
                Source = srcPage
            };
            page.SetBinding(SimpleDialogPage.DescriptionProperty, binding);

            binding = new Binding("PageTitle")
            {
                Mode = BindingMode.OneWay,
                Source = srcPage
            };

            page.SetBinding(SimpleDialogPage.PageTitleProperty, binding);
            return page;
        }
    }
}
