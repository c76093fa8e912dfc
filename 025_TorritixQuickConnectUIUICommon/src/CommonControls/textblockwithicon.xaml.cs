/*
 * Displays Text beside an icon chosen by IconType. The icon is resolved once, in the Loaded
 * handler, by mapping IconType to a resource key and looking that key up with TryFindResource.
 * IconType has no change callback, so setting it after load does not change imgIcon in this code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Interaction logic for textblockwithicon.xaml
    /// </summary>
    public partial class TextblockWithIcon : UserControl
    {
        #region props

        #region IconType

        /// <summary>
        /// Defaults to InfoBright, so a control with no IconType set looks up the iconInfo
        /// resource.
        /// </summary>
        public static DependencyProperty IconTypeProperty =
            DependencyProperty.Register("IconType", typeof(IconTypes), typeof(TextblockWithIcon),
            new FrameworkPropertyMetadata(IconTypes.InfoBright));

        public IconTypes IconType
        {
            get { return (IconTypes)GetValue(IconTypeProperty); }
            set { SetValue(IconTypeProperty, value); }
        }

        #endregion

        #region Text

        public static DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextblockWithIcon),
            new FrameworkPropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion

        #endregion

        public TextblockWithIcon()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(TextblockWithIcon_Loaded);
        }

        void TextblockWithIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // At load the control sits in its element tree, so TryFindResource can reach resources
            // defined on its ancestors and the application.
            imgIcon.Source = GetIcon(IconType);
        }


        private ImageSource GetIcon(IconTypes type)
        {
            string rKey = "";
            // An IconTypes value not listed here keeps the initial key.
            switch (type)
            {
                case IconTypes.InfoBright:
                    rKey = "iconInfo";
                    break;
                case IconTypes.InfoDark:
                    rKey = "iconInfo16";
                    break;
                case IconTypes.Warning:
                    rKey = "iconWarning16";
                    break;
                case IconTypes.Error:
                    rKey = "iconError16";
                    break;
            }

            // TryFindResource returns null when no resource has the key, which leaves the image
            // without a source instead of throwing; the cast throws if the resource found is not
            // an ImageSource.
            return (ImageSource)TryFindResource(rKey);
        }
    }
}
