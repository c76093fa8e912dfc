using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    public partial class ExtendedGridViewColumn : GridViewColumn, INotifyPropertyChanged
    {
        #region Dependency Props

        /// <summary>
        /// Using a DependencyProperty as the backing store for Margin.  This enables animation, styling, binding, etc...
        /// </summary>
        public static DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(ExtendedGridViewColumn));

        /// <summary>
        /// Using a DependencyProperty as the backing store for HasSplitter.  This enables animation, styling, binding, etc...
        /// </summary>
        public static DependencyProperty HasSplitterProperty =
            DependencyProperty.Register("HasSplitter", typeof(Boolean), typeof(ExtendedGridViewColumn),
            new PropertyMetadata(true));

        #endregion Dependency Props

        #region Properties

        /// <summary>
        /// Gets or sets the margin of the column.
        /// </summary>
        public Thickness Margin
        {
            // With no metadata given, the default is a zero Thickness.
            get { return (Thickness)GetValue(MarginProperty); }
            set
            {
                // Bindings and styles set the dependency property directly and bypass this setter,
                // so logic added here would not always run.
                SetValue(MarginProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the column has a splitter.
        /// </summary>
        public Boolean HasSplitter
        {
            // Defaults to true when not set.
            get { return (Boolean)GetValue(HasSplitterProperty); }
            set
            {
                SetValue(HasSplitterProperty, value);
            }
        }

        #endregion Properties

        #region Ctors

        public ExtendedGridViewColumn()
        {
            // Loads the XAML part of the column, which names it root.
            InitializeComponent();
        }

        #endregion Ctors


    }
}
