/*
 * Makes a PasswordBox's Password bindable through an attached Password property that binds two-way
 * by default. Attach must be set to true so that PasswordChanged is hooked, which copies what the
 * user types into the attached property. Changes coming the other way, from the binding, are
 * written into the box by OnPasswordPropertyChanged. A private IsUpdating flag marks the copy from
 * the box, so the callback does not write the same text back into it.
 */
namespace Torritix.QuickConnect.UI.UICommon.Helpers
{
    using System.Windows;
    using System.Windows.Controls;

    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty PasswordProperty =
         DependencyProperty.RegisterAttached("Password", typeof(string),
         typeof(PasswordBoxHelper), new FrameworkPropertyMetadata(string.Empty,
         FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnPasswordPropertyChanged)));

        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(bool), 
            typeof(PasswordBoxHelper), new PropertyMetadata(false, new PropertyChangedCallback(Attach)));

        /// <summary>
        /// Set only for the length of PasswordChanged, so OnPasswordPropertyChanged can tell its
        /// own echo from a change made by the binding.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxHelper));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // Unhooks around the write so that setting Password does not raise PasswordChanged and
            // loop back into SetPassword; hooking it again afterwards also attaches the handler to
            // a box whose Attach was never set.
            passwordBox.PasswordChanged -= PasswordChanged;

            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }
            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            if (passwordBox == null)
            {
                return;
            }

            // Old and new flags are handled separately, so each switch from true to false removes
            // the handler that the earlier switch from false to true added.
            if ((bool)(e.OldValue))
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)(e.NewValue))
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
            
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // Example: typing "a" sets IsUpdating, stores "a" in the attached property, whose
            // callback then skips writing to the box, and finally clears the flag.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}
