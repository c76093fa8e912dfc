using System.Windows;

namespace Torritix.QuickConnect.UI
{
    public abstract partial class SearchList
    {
        /// <summary>
        /// Margin of the whole page inside the dialog that shows it.
        /// </summary>
        public Thickness OuterMargin
        {
            get { return Margin; }
            set { Margin = value; }
        }

        /// <summary>
        /// Which of the dialog's buttons a list shown on its own offers, and the cancel button's text.
        /// </summary>
        public bool IsCancelButtonVisible { get; set; }

        public bool IsAcceptButtonVisible { get; set; }

        public string CancelButtonText { get; set; }
    }
}
