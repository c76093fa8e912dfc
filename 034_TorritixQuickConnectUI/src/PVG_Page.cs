/*
 * Serves as a WPF page control that holds a rule in the RuleEntry dependency property, alongside
 * its entry type, an attribute schema collection and a connector image, all settable from bindings
 * or code. Callers load a rule through LoadData, which replaces RuleEntry with a clone, and can
 * then call SaveData, which is empty here and virtual for overriding.
 */
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.ViewModels;
using System.Windows;
using System.Windows.Media;

namespace Torritix.QuickConnect.UI
{
    public class PVG_Page : UserControl, IPVG_Page
    {
        public static readonly DependencyProperty RuleEntryTypeProperty = DependencyProperty.Register(
            "RuleEntryType",
            typeof(RuleEntryType),
            typeof(PVG_Page), 
            new PropertyMetadata(RuleEntryType.Text));
        
        public RuleEntryType RuleEntryType
        {
            get { return (RuleEntryType)GetValue(RuleEntryTypeProperty); }
            set { SetValue(RuleEntryTypeProperty, value); }
        }

        /// <summary>
        /// The default RuleEntry is built once when the property is registered, so every page that
        /// never sets RuleEntry reads that same instance.
        /// </summary>
        public  static readonly DependencyProperty RuleEntryProperty = DependencyProperty.Register(
            "RuleEntry",
            typeof(RuleEntry),
            typeof(PVG_Page),
            new PropertyMetadata(new RuleEntry()));
        
        public RuleEntry RuleEntry
        {
            get { return (RuleEntry)GetValue(RuleEntryProperty); }
            set { SetValue(RuleEntryProperty, value); }
        }
        public static readonly DependencyProperty ObjectSchemaProperty = DependencyProperty.Register(
            "ObjectSchema",
            typeof(AttributeSchemaCollection),
            typeof(PVG_Page),
            new PropertyMetadata(null));
        public AttributeSchemaCollection ObjectSchema
        {
            get { return (AttributeSchemaCollection)GetValue(ObjectSchemaProperty); }
            set { SetValue(ObjectSchemaProperty, value); }
        }

        public static readonly DependencyProperty ConnectorIconProperty = DependencyProperty.Register(
            "ConnectorIcon",
            typeof(ImageSource),
            typeof(PVG_Page),
            new PropertyMetadata(null));
        public ImageSource ConnectorIcon
        {
            get { return (ImageSource)GetValue(ConnectorIconProperty); }
            set { SetValue(ConnectorIconProperty, value); }
        }

        /// <summary>
        /// A null data throws before RuleEntry is assigned, leaving the previous value in place.
        /// </summary>
        public virtual void LoadData(RuleEntry data)
        {
            RuleEntry = data.Clone();
        }

        public virtual void SaveData()
        { }

    }
}
