/*
 * Settings page that lists a connection's password attribute definitions and lets the user add,
 * edit or remove them. Each time the page becomes visible it rebuilds Parameters from
 * ConnectionParameters and takes PasswordAttributes from it. Add and edit both open
 * EditPwdAttributeDialog with the connector proxy. Every accepted change writes the collection
 * back to Parameters and refreshes its default view so the list redraws. The three commands are
 * enabled only while the proxy exists and reports a connection; edit and remove also need a
 * selected row. Clicking a column header sorts the list, and the last header and direction are
 * remembered between clicks.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.QuickConnect.Connectors.RalveLia;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.Connectors.TelveDex.ViewModels;
using PwdAttrDef = Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration.PwdAttrDef;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex
{
  public partial class PasswordSyncSettings : ConnectorPage
  {
    private static readonly RoutedCommand _addAttribute = new RoutedCommand();
    private static readonly RoutedCommand _editAttribute = new RoutedCommand();
    private static readonly RoutedCommand _removeAttribute = new RoutedCommand();

    public static readonly DependencyProperty ParametersProperty = DependencyProperty.Register( "PwdSettingsConnectionParameters", typeof( ConnectionInfoHelper ), typeof( ActiveEntryConnection ) );
    public static readonly DependencyProperty PasswordAttributesProperty = DependencyProperty.Register("PwdSettingsPasswordAttributes", typeof(PwdAttrDefCollection), typeof(PasswordSyncSettings));

    /// <summary>
    /// These hold the previous sort header and direction. They are passed by ref to
    /// SortingUtils.Sort, so the state carries over from one click to the next.
    /// </summary>
    private GridViewColumnHeader _lastHeaderPwdAttrClicked;
    private ListSortDirection _lastPwdAttrDirection;
    public PasswordSyncSettings()
    {
      InitializeComponent();

      this.CommandBindings.Add( new CommandBinding( AddAttribute , this.ExecutedAddAttribute , this.CanExecuteAddAttribute ) );
      this.CommandBindings.Add( new CommandBinding( EditAttribute , this.ExecutedEditAttribute , this.CanExecuteEditAttribute ) );
      this.CommandBindings.Add( new CommandBinding( RemoveAttribute , this.ExecutedRemoveAttribute , this.CanExecuteRemoveAttribute ) );

      this.IsVisibleChanged += ( sender , e ) =>
      {
        if ( this.IsVisible )
        {
            // Rebuilt on every show, so the list is reloaded from ConnectionParameters rather than
            // kept from the previous visit.
            this.Parameters = new ConnectionInfoHelper(this.ConnectionParameters);

            PasswordAttributes = Parameters.PasswordAttributes;
        }
      };

      this.Loaded += ( sender , e ) =>
      { 
        // Runs once the page is loaded, so the list control exists when the initial sort is
        // applied.
        SortingUtils.InitialSort( this , this.PwdAttributeList );
      };
    }

    #region properties

    public static RoutedCommand AddAttribute
    {
      get { return _addAttribute; }
    }

    public static RoutedCommand EditAttribute
    {
      get { return _editAttribute; }
    }

    public static RoutedCommand RemoveAttribute
    {
      get { return _removeAttribute; }
    }

    public ConnectionInfoHelper Parameters
    {
      get { return (ConnectionInfoHelper) GetValue( ParametersProperty ); }
      set { SetValue( ParametersProperty , value ); }
    }

    public PwdAttrDefCollection PasswordAttributes
    {
      get { return (PwdAttrDefCollection) GetValue( PasswordAttributesProperty ); }
      set { SetValue( PasswordAttributesProperty , value ); }
    }

    #endregion

    #region commands

    private void CanExecuteAddAttribute( object sender , CanExecuteRoutedEventArgs e )
    {
      // The dialog's constructor calls GetClasses on the proxy, so adding is allowed only while
      // the proxy reports a connection.
      e.CanExecute = ConnectorProxy != null && ConnectorProxy.IsConnected();
    }

    private void ExecutedAddAttribute( object sender , ExecutedRoutedEventArgs e )
    {
      EditPwdAttributeDialog cs = new EditPwdAttributeDialog(this.ConnectorProxy);
      // No view model is passed; when the dialog is shown it creates a blank definition because
      // CurrentPasswordAttribute was never set.
      var result = CommonDialog.ShowDialog( cs , null );
      if ( result == true )
      {
        // Only an accepted dialog adds the entry. The collection is then written back to
        // Parameters and its view refreshed, so the new row appears in sorted order.
        this.PasswordAttributes.Add(cs.CurrentPasswordAttribute);
        this.Parameters.PasswordAttributes = PasswordAttributes;
        CollectionViewSource.GetDefaultView(PasswordAttributes).Refresh();
      }
    }

    private void CanExecuteEditAttribute( object sender , CanExecuteRoutedEventArgs e )
    {
      PwdAttrDef attr = PwdAttributeList.SelectedItem as PwdAttrDef;
      e.CanExecute = ConnectorProxy != null &&
                     ConnectorProxy.IsConnected() &&
                     attr != null;
    }

    private void ExecutedEditAttribute( object sender , ExecutedRoutedEventArgs e )
    {
      PwdAttrDef attr = PwdAttributeList.SelectedItem as PwdAttrDef;
      if ( attr == null )
      {
        return;
      }

      // The object initializer runs after the constructor, so CurrentPasswordAttribute is set
      // before the dialog is shown. The dialog therefore opens showing the clone's class and
      // attribute. It works on the result of Clone rather than on the selected row itself.
      EditPwdAttributeDialog cs = new EditPwdAttributeDialog(this.ConnectorProxy)
                                        {
                                            CurrentPasswordAttribute = attr.Clone()
                                        };
        var result = CommonDialog.ShowDialog( cs , null );
      if ( result == true )
      {
          // The entry is replaced by removing it under its old object type and adding the dialog's
          // result, so the original row goes away even when the object type was changed.
          PasswordAttributes.Remove(attr.ObjectType);
          PasswordAttributes.Add(cs.CurrentPasswordAttribute);

          Parameters.PasswordAttributes = PasswordAttributes;
          CollectionViewSource.GetDefaultView(PasswordAttributes).Refresh();
      }
    }

    private void CanExecuteRemoveAttribute( object sender , CanExecuteRoutedEventArgs e )
    {
      PwdAttrDef attr = PwdAttributeList.SelectedItem as PwdAttrDef;
      e.CanExecute = ConnectorProxy != null &&
                     ConnectorProxy.IsConnected() &&
                     attr != null;
    }

    private void ExecutedRemoveAttribute( object sender , ExecutedRoutedEventArgs e )
    {
      PwdAttrDef attr = PwdAttributeList.SelectedItem as PwdAttrDef;
      if ( attr == null )
      {
        return;
      }

      // Remove is keyed by object type and reports whether anything was removed; Parameters and
      // the view are updated only in that case.
      if (PasswordAttributes.Remove(attr.ObjectType))
      {
        this.Parameters.PasswordAttributes = PasswordAttributes;
        CollectionViewSource.GetDefaultView(PasswordAttributes).Refresh();
      }
    }

    private void PwdAttributeList_MouseDoubleClick(object sender , MouseButtonEventArgs e)
    {
      // Repeats the edit flow of ExecutedEditAttribute for the double-clicked row.
      PwdAttrDef attr = PwdAttributeList.SelectedItem as PwdAttrDef;
      if (attr == null)
      {
        return;
      }

      EditPwdAttributeDialog cs = new EditPwdAttributeDialog(this.ConnectorProxy)
      {
          CurrentPasswordAttribute = attr.Clone()
      };
        var result = CommonDialog.ShowDialog(cs, null);
      if (result == true)
      {
          PasswordAttributes.Remove(attr.ObjectType);
          PasswordAttributes.Add(cs.CurrentPasswordAttribute);

          Parameters.PasswordAttributes = PasswordAttributes;
          CollectionViewSource.GetDefaultView(PasswordAttributes).Refresh();
      }
    }

    private void GridViewPwdAttributeList_Click( object sender , RoutedEventArgs e )
    {
      GridViewColumnHeader dataUserColumn = e.OriginalSource as GridViewColumnHeader;
      // Clicks that do not come from a header bound to a column are ignored.
      if ( dataUserColumn == null || dataUserColumn.Column == null )
      {
        return;
      }

      // Must match the Object Type header text in the XAML; only that column sorts
      // by object type, the other by attribute.
      const string columnHeader = "Object Type";
        string columnText = dataUserColumn.Column.Header as string;
        // For example, a click on the "Object Type" header sorts with CompareType.ObjectType,
        // while any other header, or one whose Header is not a string, sorts with
        // CompareType.Attribute.
        SortingUtils.Sort(this, PwdAttributeList, dataUserColumn, ref _lastHeaderPwdAttrClicked, ref _lastPwdAttrDirection, columnText == columnHeader ? CompareType.ObjectType : CompareType.Attribute);
    }

    #endregion
  }
}
