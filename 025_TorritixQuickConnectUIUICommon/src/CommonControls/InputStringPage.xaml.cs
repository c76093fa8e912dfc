/*
 * A dialog page that takes one string from the user and reports through the
 * IUpdateEditDialogFunctions members whether the dialog can go on. DataReady is kept in step with
 * Value by a property-changed callback, so the page counts as ready only while Value holds a
 * non-empty string. Most of the dialog members return fixed results: the page hands itself back as
 * its content, has no title, template or data context, and its save and apply steps do nothing.
 */
namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This page is used to input string value
    /// </summary>
    public partial class InputStringPage : DialogPage, IUpdateEditDialogFunctions
    {
        public static readonly DependencyProperty ValueDescriptionProperty = DependencyProperty.Register(
            "ValueDescription",
            typeof(string),
            typeof(InputStringPage), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to string.Empty, and every later change runs ValueChangedCallback, which
        /// recomputes DataReady from the new text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(string), typeof(InputStringPage),
            new PropertyMetadata(string.Empty, new PropertyChangedCallback(ValueChangedCallback)));

        public string ValueDescription 
        {
            get { return (string)GetValue(ValueDescriptionProperty); }
            set { base.SetValue(ValueDescriptionProperty, value); }
        }

        public string Value
        { 
            get { return (string)GetValue(ValueProperty); }
            set { base.SetValue(ValueProperty, value); }
        }

        public InputStringPage()
        {
            // Starts not ready because the default of string.Empty never fires the changed
            // callback, so DataReady stays false until Value is first set to something else.
            this.DataReady = false;
            InitializeComponent();
        }

        #region IUpdateEditDialogFunctions member

        public string GetHeaderText()
        {
            return "Create New Synchronization Workflow";
        }

        public string GetTitleText()
        {
            return null;
        }

        public DependencyObject GetContent()
        {
            return this;
        }

        public string GetTemplateName()
        {
            return null;
        }

        public object GetDataContext()
        {
            return null;
        }

        public void SaveData()
        {
            return;
        }

        public bool IsDataReady()
        {
            // Mirrors the last Value change: setting Value to "abc" makes this true, and setting
            // it back to "" or null makes it false.
            return DataReady;
        }

        public bool DataIsChanged()
        {
            //no data to check changed
            return false;     
        }

        public void ApplyDataChange()
        {
            return;
        }

        public bool ValidateData()
        {
            return true;
        }

        #endregion

        #region internal function

        /// <summary>
        /// Data is ready if the value is not null or empty
        /// </summary>
        /// <param name="d">the dependency object</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputStringPage provider = d as InputStringPage;
            if (provider != null)
            {
                provider.DataReady = !string.IsNullOrEmpty((string)e.NewValue);
            }
        }

        #endregion
    }
}
