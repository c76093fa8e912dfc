/*
 * An extension page for the script extension whose Validate override returns the result of
 * Validate on the FirstPageViewModel bound as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Torritix.QuickConnect.Extensions.ScriptExtension.ViewModels;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;

namespace Torritix.ValbeRia.Extensions.ScriptExtension
{
    /// <summary>
    /// Interaction logic for FirstPage.xaml
    /// </summary>
    public partial class FirstPage : QcExtensionPage
    {
        public FirstPage()
        {
            InitializeComponent();
        }

        public override bool Validate()
        {
            // The as-cast yields null for any other DataContext, so a FirstPageViewModel must be
            // assigned before Validate is called.
            return (DataContext as FirstPageViewModel).Validate();
        }
    }
}
