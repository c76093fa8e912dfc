/*
 * Dialog page that lets the user choose a schema class and then one of that class's attributes,
 * and stores both names in CurrentPasswordAttribute. The class list is loaded once from the
 * connector proxy when the dialog is built. Attributes are fetched again for the current class
 * each time they are picked or displayed. Each picker opens a selection dialog, copies the choice
 * into CurrentPasswordAttribute, refreshes the two text boxes and recomputes DataReady from
 * IsValid. A caller editing an existing entry sets CurrentPasswordAttribute before showing the
 * dialog; otherwise a blank one is created when the dialog becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.Connectors.TelveDex.ViewModels;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex
{
  public partial class EditPwdAttributeDialog : DialogPage
  {
    private static readonly RoutedCommand _specifyClass = new RoutedCommand();
    private static readonly RoutedCommand _specifyAttribute = new RoutedCommand();

    private readonly IConnectorProxy _connectorProxy;

    public static readonly DependencyProperty SchemaClassesProperty = DependencyProperty.Register( "SchemaClasses", typeof( List<ClassSchemaDefinition> ),    typeof( EditPwdAttributeDialog ) );
    public static readonly DependencyProperty CurrentPasswordAttributeProperty = DependencyProperty.Register( "CurrentPasswordAttribute", typeof( PwdAttrDef ), typeof( EditPwdAttributeDialog ) );

    public EditPwdAttributeDialog(IConnectorProxy connectorProxy )
    {
      InitializeComponent();

      CommandBindings.Add( new CommandBinding( SpecifyClassCommand , ExecutedSpecifyClass ) );
      CommandBindings.Add( new CommandBinding( SpecifyAttributeCommand , ExecutedSpecifyAttribute , CanExecuteSpecifyAttribute ) );
      _connectorProxy = connectorProxy;

      // Fetched a single time; later class lookups for preselection and display search this list
      // rather than asking the proxy again.
      SchemaClasses = _connectorProxy.GetClasses().ToList();

      IsVisibleChanged += ( sender , e ) =>
      {
        if ( IsVisible )
        {
          // prepare all UI parts for display
          if ( CurrentPasswordAttribute == null )
          {
            // No definition was supplied before showing, so the dialog starts from a blank one and
            // leaves the text boxes as they are.
            CurrentPasswordAttribute = new PwdAttrDef();
          }
          else
          {
            // Fills both text boxes from the supplied definition, so an edit opens showing its
            // current class and attribute.
            DisplayObjectClass();
            DisplayAttribute();
          }
           
          DataReady = CurrentPasswordAttribute.IsValid();
        }
      };
    }

    #region properties
      public IList<ClassSchemaDefinition> SchemaClasses
      {
        get { return ( IList<ClassSchemaDefinition> ) GetValue( SchemaClassesProperty ); }
        set { SetValue( SchemaClassesProperty , value ); }
      }

      public static RoutedCommand SpecifyClassCommand
      {
        get { return _specifyClass; }
      }

      public static RoutedCommand SpecifyAttributeCommand
      {
        get { return _specifyAttribute; }
      }

      public PwdAttrDef CurrentPasswordAttribute
      {
        get { return ( PwdAttrDef ) GetValue( CurrentPasswordAttributeProperty ); }
        set { SetValue( CurrentPasswordAttributeProperty , value ); }
      }
    #endregion

    #region commands
      private void ExecutedSpecifyClass( object sender , ExecutedRoutedEventArgs e )
      {
        // Preselects the class whose Name matches ObjectType with case-sensitive Equals; if there
        // is no match or no ObjectType yet, nothing is preselected.
        ClassSelectionDialogViewModel viewModel = new ClassSelectionDialogViewModel( SchemaClasses )
              {
                SelectedClass = SchemaClasses.FirstOrDefault(c => c.Name.Equals(CurrentPasswordAttribute.ObjectType))
              };

        var cs = new ClassSelectionDialog();
        var result = CommonDialog.ShowDialog( cs , viewModel );
        if ( result == true )
        {
          // reset attribute if the new class is different from the one currently selected
          if ( !string.Equals( CurrentPasswordAttribute.ObjectType , viewModel.SelectedClass.Name ,
                               StringComparison.OrdinalIgnoreCase ) )
          {
            // The old attribute name belonged to the previous class, so it is cleared. Picking the
            // same class again keeps it, even when only the letter case differs, such as "User" vs
            // "user".
            CurrentPasswordAttribute.Attribute = null;
          }

          CurrentPasswordAttribute.ObjectType = viewModel.SelectedClass.Name;

          // Passes the chosen definition directly, so no lookup in SchemaClasses is needed to
          // build its representation.
          this.DisplayObjectClass( viewModel.SelectedClass );
          this.DisplayAttribute();

          this.DataReady = CurrentPasswordAttribute.IsValid();
        }
      }

      private void CanExecuteSpecifyAttribute( object sender , CanExecuteRoutedEventArgs e )
      {
        // Attributes can only be listed for a class, so this command stays disabled until a class
        // has been chosen.
        e.CanExecute = CurrentPasswordAttribute != null && CurrentPasswordAttribute.ObjectType != null;
      }

      private void ExecutedSpecifyAttribute( object sender , ExecutedRoutedEventArgs e )
      {
        // Asks the proxy for the current class's attributes on every use, so the list matches the
        // class just chosen.
        List<AttributeSchemaDefinition> attributes = _connectorProxy.GetAttributes( CurrentPasswordAttribute.ObjectType ).ToList();
        
        AttributeSelectionDialogViewModel viewModel = new AttributeSelectionDialogViewModel( attributes )
        {
          SelectedAttribute = attributes.FirstOrDefault( a => a.Name.Equals( CurrentPasswordAttribute.Attribute ) )
        };

        var cs = new AttributeSelectionDialog();
        var result = CommonDialog.ShowDialog( cs , viewModel );
        if ( result == true )
        {
          // set attribute value by attribute identifier
          CurrentPasswordAttribute.Attribute = viewModel.SelectedAttribute.Name;

          this.DisplayAttribute();

          this.DataReady = CurrentPasswordAttribute.IsValid();
        }
      }
    #endregion

    private void DisplayObjectClass()
    {
      string objectType = CurrentPasswordAttribute.ObjectType;
      // An empty ObjectType gives an empty box. Otherwise the definition is looked up in
      // SchemaClasses by exact name and handed to GetClassRepresentation, and it may be null if no
      // class matches.
      this.txtBoxObjectClass.Text = string.IsNullOrEmpty(objectType) ? "" : SchemaRepresentationHelper.GetClassRepresentation(objectType, SchemaClasses.FirstOrDefault(c => c.Name.Equals(objectType)));
    }

    private void DisplayObjectClass(ClassSchemaDefinition objectClass)
    {
      string objectType = CurrentPasswordAttribute.ObjectType;
      txtBoxObjectClass.Text = string.IsNullOrEmpty(objectType) ? "" : SchemaRepresentationHelper.GetClassRepresentation(objectType, objectClass);
    }

    private void DisplayAttribute()
    {
      string text = string.Empty;
      // With no class or no attribute chosen there is nothing to show, so the box is cleared.
      if ( string.IsNullOrEmpty( CurrentPasswordAttribute.ObjectType ) || string.IsNullOrEmpty( CurrentPasswordAttribute.Attribute ) )
      {
        txtBoxAttribute.Text = text;
        return;
      }

      IEnumerable<AttributeSchemaDefinition> attributes = _connectorProxy.GetAttributes( CurrentPasswordAttribute.ObjectType );
      if ( attributes != null )
      {
        AttributeSchemaDefinition attr = attributes.FirstOrDefault(x => x.Name.Equals(CurrentPasswordAttribute.Attribute));
        if ( attr != null )
        {
          text = SchemaRepresentationHelper.GetAttributeRepresentation(CurrentPasswordAttribute.Attribute, attr);
        }
        else
        {
          // If the schema has no attribute by that name, the stored name is shown as it is instead
          // of a formatted representation.
          text = CurrentPasswordAttribute.Attribute;
        }
      }
      else
      {
        var name = CurrentPasswordAttribute.Attribute;
        if ( !string.IsNullOrEmpty( name ) )
        {
          text = name;
        }
      }

      txtBoxAttribute.Text = text;
    }
  }
}
