/*
 * Declares an enumeration of four icon kinds: two info variants, a warning and an error.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    public enum IconTypes
    {
        InfoBright,
        InfoDark,
        Warning,
        Error
    }
}
