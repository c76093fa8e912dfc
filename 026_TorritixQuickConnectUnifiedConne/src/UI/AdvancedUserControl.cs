/*
 * A WPF UserControl base class that adds dependency properties for an initial focus target, outer
 * scrollbar visibility and a loading flag, plus a helper that raises PropertyChanged. When the
 * control loads, it looks up the element named by FocusedElement in its name scope and gives that
 * element keyboard focus.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    public class AdvancedUserControl : UserControl, INotifyPropertyChanged 
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region DependenctProperties

        /// <summary>
        /// Holds the x:Name of a child element to focus. It is registered without metadata, so it
        /// defaults to null and nothing is focused unless it is set.
        /// </summary>
        public static DependencyProperty FocusedElementProperty =
            DependencyProperty.Register("FocusedElement", typeof (String), typeof (AdvancedUserControl));

   
    /// <summary>
    /// Attept to alloww binding to control in declarative XML
    /// </summary>


    public virtual String FocusedElement
    {
        get { return (String) GetValue(FocusedElementProperty); }
        set { SetValue(FocusedElementProperty, value); }
    }

    /// <summary>
    /// Both outer scroll properties default to Disabled. Nothing in this class reads them; they
    /// only store a value that other code can bind to.
    /// </summary>
    public static DependencyProperty VerticalOuterScrollProperty =
        DependencyProperty.Register("VerticalOuterScroll",
                                    typeof (ScrollBarVisibility),
                                    typeof (AdvancedUserControl),
                                    new PropertyMetadata(ScrollBarVisibility.Disabled));

    public ScrollBarVisibility VerticalOuterScroll
    {
        set { SetValue(VerticalOuterScrollProperty, value); }
        get { return (ScrollBarVisibility) GetValue(VerticalOuterScrollProperty); }
    }

    public static DependencyProperty HorizontalOuterScrollProperty =
        DependencyProperty.Register("HorizontalOuterScroll",
                                    typeof (ScrollBarVisibility),
                                    typeof (AdvancedUserControl),
                                    new PropertyMetadata(ScrollBarVisibility.Disabled));

    public ScrollBarVisibility HorizontalOuterScroll
    {
        set { SetValue(HorizontalOuterScrollProperty, value); }
        get { return (ScrollBarVisibility) GetValue(HorizontalOuterScrollProperty); }
    }

    /// <summary>
    /// IsLoading defaults to false and, like the scroll properties, is only stored here.
    /// </summary>
    public static readonly DependencyProperty IsLoadingProperty =
        DependencyProperty.Register("IsLoading",
                                    typeof (Boolean),
                                    typeof (AdvancedUserControl),
                                    new PropertyMetadata(false));

    public bool IsLoading
    {
        get { return (bool) GetValue(IsLoadingProperty); }
        set { SetValue(IsLoadingProperty, value); }
    }
        #endregion
        public AdvancedUserControl()
        {
            // Focusing waits for Loaded because the named element must exist and be in the visual
            // tree before it can take focus.
            Loaded += (sender, e) =>
                          {
                              if (!String.IsNullOrEmpty(FocusedElement))
                              {
                                  // FindName returns null for an unknown name, and the as cast
                                  // yields null for a non-UIElement, so either case silently skips
                                  // focusing.
                                  var focusedElement = FindName(FocusedElement) as UIElement;
                                  if (focusedElement != null)
                                    focusedElement.Focus();

                              }
                          };
  
        }




        /// <summary>
        /// Raises change notification for ordinary CLR properties; dependency properties notify
        /// bindings through WPF themselves.
        /// </summary>
        public void Notify(String propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }




    }
}
