/*
 * After the window has loaded, each list item's container is given a Name taken from the
 * automation ID of the page that the item presents.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

namespace Torritix.QuickConnect.UI
{
  public partial class MainWindow
  {
    public MainWindow()
    {
      InitializeComponent();
      // Naming waits for Loaded because ContainerFromItem returns null until the list has
      // generated its item containers.
      Loaded += MainWindow_Loaded;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      FillListItemsNames();
    }

    private void FillListItemsNames()
    {
      foreach (MainListItemPagesPresenter p in listMain.Items)
      {
        ListBoxItem lbi = listMain.ItemContainerGenerator.ContainerFromItem(p) as ListBoxItem;
        lbi.Name = AutomationProperties.GetAutomationId(p.ListItemPage.Page);
      }
    }
  }
}
