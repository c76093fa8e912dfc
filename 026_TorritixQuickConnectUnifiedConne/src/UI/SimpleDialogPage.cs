using System.Windows;
using System.Windows.Media;

namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    /// <summary>
    /// A page shown in a wizard or in a CommonDialog: a title, a description, an icon, and whether
    /// its data is ready. The host moves on only when DataReady holds and Validate returns true.
    /// </summary>
    public class SimpleDialogPage : AdvancedUserControl
    {
        public static readonly DependencyProperty DataReadyProperty =
            DependencyProperty.Register("DataReady", typeof(bool), typeof(SimpleDialogPage), new PropertyMetadata(true));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(SimpleDialogPage));

        public static readonly DependencyProperty PageTitleProperty =
            DependencyProperty.Register("PageTitle", typeof(string), typeof(SimpleDialogPage));

        public static readonly DependencyProperty PageIconProperty =
            DependencyProperty.Register("PageIcon", typeof(ImageSource), typeof(SimpleDialogPage));

        public static readonly DependencyProperty ShowDescriptionProperty =
            DependencyProperty.Register("ShowDescription", typeof(bool), typeof(SimpleDialogPage), new PropertyMetadata(true));

        public virtual bool DataReady
        {
            get { return (bool)GetValue(DataReadyProperty); }
            set { SetValue(DataReadyProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string PageTitle
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }

        public ImageSource PageIcon
        {
            get { return (ImageSource)GetValue(PageIconProperty); }
            set { SetValue(PageIconProperty, value); }
        }

        public bool ShowDescription
        {
            get { return (bool)GetValue(ShowDescriptionProperty); }
            set { SetValue(ShowDescriptionProperty, value); }
        }

        /// <summary>
        /// Called when the host leaves the page forward; false keeps the page open.
        /// </summary>
        public virtual bool Validate()
        {
            return true;
        }

        /// <summary>
        /// Called by the host before the page is shown, to fill it from its data.
        /// </summary>
        public virtual void LoadData()
        {
        }
    }
}
