namespace Torritix.QuickConnect.UI.BasicControls
{
    using System.Windows.Controls;
    using System.Windows.Data;
    using Torritix.QuickConnect.UI.UICommon.CommonControls;

    /// <summary>
    /// TextFilterControl is shown on all obect selection dialogs to filter obects by filter text
    /// </summary>
    internal class TextFilterControl : WatermarkedTextBoxAdvanced
    {
        public TextFilterControl()
        {
            // The binding uses the control itself as its source, so the path goes through
            // DataContext. This lets it pick up FilterText from whatever view model the dialog
            // inherits, with every keystroke pushed straight to the view model.
            Binding filterBinding = new Binding("DataContext.FilterText")
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            base.SetBinding(TextBox.TextProperty, filterBinding);
        }
    }
}
