using System.Windows.Media;

namespace Torritix.QuickConnect.UI
{
    using Application = System.Windows.Application;

    /// <summary>
    /// This class holds all the status images.
    /// </summary>
    public static class ImageLibrary
    {
        /// <summary>
        /// This is an error image.
        /// </summary>
        internal static ImageSource ErrorImage = Application.Current.TryFindResource("statusFail") as ImageSource;

        /// <summary>
        /// This is a successful image.
        /// </summary>
        internal static ImageSource SuccessImage = Application.Current.TryFindResource("statusSuccess") as ImageSource;

        /// <summary>
        /// This is a partial success image.
        /// </summary>
        internal static ImageSource PartSuccessImage = Application.Current.TryFindResource("statusPartialSuccess") as ImageSource;

        /// <summary>
        /// This is a scheduled image.
        /// </summary>
        internal static ImageSource IsScheduledImage = Application.Current.TryFindResource("listItemProperty_RunScheduled") as ImageSource;

        /// <summary>
        /// This is a up and down arrow image.
        /// </summary>
        internal static ImageSource BothSideArrowImage = Application.Current.TryFindResource("icon2arrows") as ImageSource;
    }
}
