namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// The wait window shown while a long operation of a page runs; it is the start-up splash
    /// window.
    /// </summary>
    public class SplashControl : SplashWindow
    {
    }
}
