/*
 * Shows a backslash-separated path in a text block, dropping leading segments and adding a "...\"
 * prefix until the rendered text is narrower than a container. The text is recomputed when Path
 * changes, once the control loads, and whenever the container is resized. The container is
 * ParentContainer if it is set at load, and otherwise the control itself. If PathFormat is not
 * empty, each candidate path replaces "{0}" in it.
 */
namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.ComponentModel;

    public class TextBlockWithPathTrimming : TextBlock, INotifyPropertyChanged
    {

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public string PathFormat
        {
            get { return (string)GetValue(PathFormatProperty); }
            set { SetValue(PathFormatProperty, value); }
        }

        #region ParentContainer
        /// <summary>
        /// ParentContainer Dependency Property
        /// </summary>
        public static readonly DependencyProperty ParentContainerProperty =
            DependencyProperty.Register("ParentContainer", typeof(FrameworkElement), typeof(TextBlockWithPathTrimming));
                  
        /// <summary>
        /// Gets or sets the ParentContainer property.  This dependency property 
        /// indicates the element whose width limits the displayed path.
        /// </summary>
        public FrameworkElement ParentContainer
        {
            get { return (FrameworkElement)GetValue(ParentContainerProperty); }
            set { SetValue(ParentContainerProperty, value); }
        }
        #endregion
        
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(TextBlockWithPathTrimming),
                new UIPropertyMetadata("", new PropertyChangedCallback(PathPropertyChanged)));

        public static readonly DependencyProperty PathFormatProperty =
            DependencyProperty.Register("PathFormat", typeof(string), typeof(TextBlockWithPathTrimming),
                new UIPropertyMetadata(""));

        private FrameworkElement _container;

        public TextBlockWithPathTrimming()
        {
            this.Loaded +=new RoutedEventHandler(PathTrimmingTextBlock_Loaded);
        }

        /// <summary>
        /// Recomputes Text whenever Path changes. Before the control has loaded, _container is
        /// null, so GetTrimmedPath returns the current Text and nothing visible changes.
        /// </summary>
        private static void PathPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TextBlockWithPathTrimming textBlock = obj as TextBlockWithPathTrimming;
            textBlock.Text = textBlock.GetTrimmedPath();
        }

        private void PathTrimmingTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // The container is picked once, at load. Its width, not the text block's own, bounds
            // the measured path.
            _container = ParentContainer != null ? ParentContainer : this;

            _container.SizeChanged +=new SizeChangedEventHandler(container_SizeChanged);
            this.Text = GetTrimmedPath();
        }

        void container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Text = GetTrimmedPath();
        }

        /// <summary>
        /// Measures candidate strings with the format applied and trims from the front until one
        /// fits. Example: if "C:\a\b.txt" is too wide, the next tries are "...\a\b.txt" and then
        /// "...\b.txt". Once no backslash is left, characters are removed one at a time from the
        /// front.
        /// </summary>
        private string GetTrimmedPath()
        {
            if (string.IsNullOrEmpty(this.Path) || _container == null)
            {
                return this.Text;
            }

            string path = this.Path;
            string trimmedPath = null;
            bool fits = true;

            do
            {
                // fits starts true, so the first pass measures the untrimmed path without the
                // prefix; every later pass carries "...\".
                string displayPath = fits ? path : @"...\" + path;

                trimmedPath = string.IsNullOrEmpty(this.PathFormat) ?
                    displayPath : this.PathFormat.Replace("{0}", displayPath);

                // The text is measured with the font family's first typeface and the control's
                // FontSize, so weight and style set on the control are not taken into account.
                var ft = new FormattedText(trimmedPath, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    FontFamily.GetTypefaces().First(), this.FontSize, this.Foreground);

                // The comparison is strict, and an ActualWidth of zero means no candidate fits.
                fits = ft.Width < _container.ActualWidth;

                if (!fits)
                {
                    if (path.Length > 0)
                    {
                        int index = path.IndexOf("\\");

                        path = index < 0 ? path.Substring(1) : path.Substring(index + 1);
                    }
                    else
                    {
                        // Even the bare "...\" prefix is too wide, so null is returned and becomes
                        // the Text.
                        return null;
                    }
                }
            }
            while (!fits);


            return trimmedPath;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            PropertyChangedEventHandler pc = this.PropertyChanged;

            if (pc != null)
            {
                pc(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
