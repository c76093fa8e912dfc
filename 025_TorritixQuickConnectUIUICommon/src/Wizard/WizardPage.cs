/*
 * Wraps a page as a wizard step whose NextPage and PreviousPage dependency properties form a
 * doubly linked chain. Assigning a non-null NextPage fires a callback that points the new page's
 * PreviousPage back at this page and raises a NextPage notification, so callers set only the
 * forward links. Other properties hold the Next caption, the single-page flag and whether Back and
 * Cancel are enabled. Validate defers to the wrapped content when that content is a
 * SimpleDialogPage.
 */
using System;

using System.Windows;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.UICommon.Wizard
{
    /// <summary>
    /// Single page of a wizard, linked to its previous and next pages
    /// </summary>
    public class WizardPage : SimpleDialogPage
    {
        /// <summary>
        /// Its change callback keeps the back link and the change notification in step with the
        /// forward link.
        /// </summary>
        public static readonly DependencyProperty NextPageProperty = DependencyProperty.Register("NextPage", typeof(WizardPage),
            typeof(WizardPage), new PropertyMetadata(NextPageChanged));
        /// <summary>
        /// Defaults to the caption "Next".
        /// </summary>
        public static readonly DependencyProperty NextButtonTextProperty = DependencyProperty.Register("NextButtonText", typeof(string),
          typeof(WizardPage), new PropertyMetadata("Next"));
        public static readonly DependencyProperty PreviousPageProperty = DependencyProperty.Register("PreviousPage", typeof(WizardPage), typeof(WizardPage));

        /// <summary>
        /// Defaults to false; when true, Next finishes the wizard even if a NextPage is set.
        /// </summary>
        public static readonly DependencyProperty IsSinglePageProperty = DependencyProperty.RegisterAttached("IsSinglePage", typeof(bool), typeof(WizardPage), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to true, and NavigationWizard combines it with the presence of a previous page.
        /// </summary>
        public static readonly DependencyProperty IsBackButtonEnabledProperty = DependencyProperty.Register("IsBackButtonEnabled", typeof(bool), typeof(WizardPage), new PropertyMetadata(true));

        public static readonly DependencyProperty IsCancelButtonEnabledProperty = DependencyProperty.Register("IsCancelButtonEnabled", typeof(bool),
         typeof(WizardPage), new PropertyMetadata(true));

         public virtual WizardPage NextPage
        {
            get
            {
                return GetValue(NextPageProperty) as WizardPage;
            }
            set
            {
                SetValue(NextPageProperty, value);
            }
        }

        public virtual string NextButtonText
        {
            get
            {
                return GetValue(NextButtonTextProperty) as string;
            }
            set
            {
                SetValue(NextButtonTextProperty, value);
            }
        }
        public virtual WizardPage PreviousPage
        {
            get
            {
                return GetValue(PreviousPageProperty) as WizardPage;
            }
            set
            {
                SetValue(PreviousPageProperty, value);
            }
        }

        public virtual bool IsSinglePage
        {
            get
            {
                return (bool)GetValue(IsSinglePageProperty);
            }
            set
            {
                SetValue(IsSinglePageProperty, value);
            }
        }

        public bool IsBackButtonEnabled
        {
            get
            {
                return (bool)GetValue(IsBackButtonEnabledProperty);
            }
            set
            {
                SetValue(IsBackButtonEnabledProperty, value);
            }
        }

        public bool IsCancelButtonEnabled
        {
            get
            {
                return (bool)GetValue(IsCancelButtonEnabledProperty);
            }
            set
            {
                SetValue(IsCancelButtonEnabledProperty, value);
            }
        }

        public override bool Validate()
        {
            // Wrapped content that is a SimpleDialogPage decides validity with its own rules; any
            // other content falls back to the base rule.
            if (this.Content is SimpleDialogPage)
            {
                return (this.Content as SimpleDialogPage).Validate();
            }
            else
            {
                return base.Validate();
            }
        }

        private static void NextPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WizardPage current = d as WizardPage;

            // Setting NextPage to null leaves every PreviousPage link unchanged.
            if (e.NewValue != null)
            {
                (e.NewValue as WizardPage).PreviousPage = current;
            }

            // NavigationWizard's PropertyObserver reacts to this notification and rebuilds its
            // header.
            current.Notify("NextPage");
        }

    }
}
