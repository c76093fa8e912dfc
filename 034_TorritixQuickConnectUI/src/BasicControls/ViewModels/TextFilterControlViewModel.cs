/*
 * Exposes a bound filter text and passes each new value to FilterEvent subscribers after raising
 * change notification.
 */
using System;

namespace Torritix.QuickConnect.UI.BasicControls.ViewModels
{
    public class TextFilterControlViewModel : Torritix.QuickConnect.UI.UICommon.MVVMCommon.ViewModelBase 
    {
        public delegate void FilterDelegate(String newFilterText);
        public event FilterDelegate FilterEvent;

        private string _filterText;
        private void RaiseFilterEvent(String newFilterText)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            FilterDelegate temp = FilterEvent;
            if (temp != null)
            {
                temp(newFilterText);
            }
        }

        public String FilterText
        {
            get { return _filterText; }
            set
            {
                // Has no equality guard, so every assignment notifies and raises the event, even
                // when the text is unchanged.
                _filterText = value;
                Notify("FilterText");
                RaiseFilterEvent(value);
            }
        }
    }

}
