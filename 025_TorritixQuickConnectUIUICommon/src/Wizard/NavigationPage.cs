using System;

using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.UICommon.Wizard
{
    /// <summary>
    /// Base class for navigatable control
    /// </summary>
    public class NavigationPage : AdvancedUserControl
    {
        /// <summary>
        /// Hides any inherited HeaderProperty via new, so bindings to Header on these pages resolve
        /// to this registration.
        /// </summary>
        new public static DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(String), typeof(NavigationPage));

        /// <summary>
        /// Indicates if this page, or any of its descendants, is a wizard. We need this so the host isn't reloaded when
        /// navigating from one wizard page to another.
        /// </summary>
        public virtual bool IsWizard
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Plain string header; NavigationWizard overwrites it with the step text on every page
        /// change.
        /// </summary>
        public string Header
        {
            get
            {
                return GetValue(HeaderProperty) as String;
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }
    }
}
