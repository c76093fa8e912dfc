/*
 * Builds a column header that filters on several properties at once: a read-only summary text box
 * and, below it, a popup holding one labelled text box per inner descriptor of a
 * MultiplePropertyDescriptor. Each inner text box is two-way bound to its own
 * CustomMultipleGridColumnHeaderTextData. A PropertyObserver on every text data object rebuilds
 * SearchFilter from the descriptor's Format whenever any value changes, and the summary box shows
 * that result. The popup is open while the summary box or any inner box has keyboard focus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.Windows;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System.Windows.Input;
using Image = System.Windows.Controls.Image;

namespace Torritix.QuickConnect.UI
{

    /// <summary>
    /// Holds the typed text for one inner property of a multiple-property column. It raises change
    /// notification on Value so the header's observer can rebuild the combined filter.
    /// </summary>
    public class CustomMultipleGridColumnHeaderTextData : Notifier
    {

        private QcPropertyDescriptor _descriptor;

        /// <summary>
        /// qc property descriptor to which the filter is bound
        /// </summary>
        public QcPropertyDescriptor Descriptor
        {
            get { return _descriptor; }
            private set { _descriptor = value; }
        }

        private string _value;

        /// <summary>
        /// text that the filter holds
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; Notify("Value"); }
        }

        public CustomMultipleGridColumnHeaderTextData(QcPropertyDescriptor d)
        {
            Descriptor = d;
        }
    }

    /// <summary>
    /// Interaction logic for CustomMultipleGridColumnHeader.xaml
    /// </summary>
    public partial class CustomMultipleGridColumnHeader : CustomGridColumnHeaderBase
    {

        private MultiplePropertyDescriptor _descriptor;

        public MultiplePropertyDescriptor Descriptor
        {
            get { return _descriptor; }
            set { _descriptor = value; }
        }

        /// <summary>
        /// Kept in a field so the observers stay reachable as long as the header does.
        /// </summary>
        private List<PropertyObserver<CustomMultipleGridColumnHeaderTextData>> _textBoxesObservers = new List<PropertyObserver<CustomMultipleGridColumnHeaderTextData>>();

        /// <summary>
        /// Has one entry per inner descriptor, in the same order, so entry n fills placeholder {n}
        /// of the descriptor's Format.
        /// </summary>
        private List<CustomMultipleGridColumnHeaderTextData> _filters = new List<CustomMultipleGridColumnHeaderTextData>();

        /// <summary>
        /// current filter is stored here
        /// </summary>
        public List<CustomMultipleGridColumnHeaderTextData> Filters
        {
            get { return _filters; }
            set { _filters = value; }
        }

        private StackPanel _textBoxesContent;

        /// <summary>
        /// object which is set as a content for the main text box
        /// </summary>
        public StackPanel TextBoxesContent
        {
            get { return _textBoxesContent; }
            private set { _textBoxesContent = value; Notify("TextBoxesContent"); }
        }


        public CustomMultipleGridColumnHeader(MultiplePropertyDescriptor descriptor)
        {
            InitializeComponent();

            // The observer handlers in GenerateContent read the Descriptor field to get Format.
            Descriptor = descriptor;

            GenerateContent(descriptor);
        }
            
        private void GenerateContent(MultiplePropertyDescriptor descriptor)
        {
            var textContainer = new StackPanel();

            //main text
            var txtMain = new TextBox
            {
                Name = "mainText",
                Style = FindResource("SearchFilterTextBoxStyle") as Style,
                IsReadOnly = true
            };

            // This is a one-way display of the combined filter, because the box is read-only and
            // SearchFilter is assigned only by the observer handlers.
            txtMain.SetBinding(TextBox.TextProperty, new Binding("SearchFilter") { Source = this });


            var mainPopupGrid = new Grid();

            // The columns are label, a 4-pixel gap, then the input box.
            mainPopupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mainPopupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Pixel) });
            mainPopupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var popupBorder = new Border
            {
                Child = mainPopupGrid,
                BorderThickness = new Thickness(1.0),
                BorderBrush = Brushes.Blue,
                Background = Brushes.White,
                Padding = new Thickness(3.0)
            };
            var popup = new Popup
            {
                PlacementTarget = txtMain,
                Child = popupBorder
            };

            var popupStyle = new Style(typeof(Popup));

            TextBox txtInnerFirst = null;

            // Each AddIsOpenTrigger call adds its own trigger to the same style, so focus in any
            // registered box opens the popup.
            AddIsOpenTrigger(popupStyle.Triggers, txtMain);

            var index = 0; //rows indexing
            foreach (QcPropertyDescriptor property in descriptor.InnerDescriptors)
            {
                //binding between text data object and the visual control
                var textData = new CustomMultipleGridColumnHeaderTextData(property);
                _filters.Add(textData);

                _textBoxesObservers.Add(new PropertyObserver<CustomMultipleGridColumnHeaderTextData>(textData)
                    .RegisterHandler("Value", (a) =>
                    { //we don't need to set box's content here as it is already set through property content listener

                        //we use another filter because to perform filtering by a correct filter format
                        SearchFilter = GenerateSearhFilter(_descriptor.Format, _filters);
                    }));

                // The spacer rows make the grid rows alternate as content, spacer, content. For
                // example, three properties give rows 0, 2 and 4 for content and rows 1 and 3 for
                // spacers.
                if (mainPopupGrid.RowDefinitions.Count > 0) //dont add a spacer for a first row
                {
                    var spacer = new RowDefinition { Height = new GridLength(4, GridUnitType.Pixel) };
                    mainPopupGrid.RowDefinitions.Add(spacer);
                }

                var row = new RowDefinition { Height = GridLength.Auto };
                mainPopupGrid.RowDefinitions.Add(row);

                var label = new TextBlock
                {
                    Text = property.PropertyName
                };

                var mainPopupText = new TextBox
                {
                    Name = string.Format("PopupTextBox{0}", index),
                    Style = FindResource("TextFilterTextBoxStyle") as Style,
                    DataContext = textData
                };

                // Pressing Return in an inner box runs the StartFiltering command.
                mainPopupText.InputBindings.Add(new InputBinding(SearchListCommands.StartFiltering, new KeyGesture(Key.Return)));

                mainPopupGrid.Children.Add(label);
                mainPopupGrid.Children.Add(mainPopupText);

                // Content rows sit at even indices because a spacer row comes before every content
                // row except the first. Index 1 maps to row 2.
                Grid.SetRow(label, index * 2);
                Grid.SetRow(mainPopupText, index * 2);
                Grid.SetColumn(mainPopupText, 2);

                if (txtInnerFirst == null)
                {
                    txtInnerFirst = mainPopupText;
                }

                // PropertyChanged updates Value on every keystroke, so SearchFilter is rebuilt as
                // the user types rather than when the box loses focus.
                var textBinding = new Binding("Value") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                mainPopupText.SetBinding(TextBox.TextProperty, textBinding);
                
                AddIsOpenTrigger(popupStyle.Triggers, mainPopupText);

                index++;

            }

            if (txtInnerFirst != null)
            {
                //set focus to inner panel item
                txtMain.GotKeyboardFocus += (s, e) =>
                {
                    txtInnerFirst.Focus();
                };
            }

            popup.Style = popupStyle;
            textContainer.Children.Add(txtMain);
            textContainer.Children.Add(popup);

            TextBoxesContent = textContainer;
        }

        /// <summary>
        /// Formats all filter values into Format and compares the result with Format filled by
        /// nulls, which string.Format renders as empty text. For example, with Format "{0} {1}" and
        /// values "a" and null, the result is "a " against " ", so "a " is returned. If every value
        /// is null or empty, both strings match and the method returns an empty string, meaning no
        /// filter.
        /// </summary>
        private string GenerateSearhFilter(string p, List<CustomMultipleGridColumnHeaderTextData> _filters)
        {
            var empty = string.Format(_descriptor.Format, new string[_filters.Count]);

            var f = string.Format(_descriptor.Format, _filters.Select(f2 => f2.Value).ToArray());

            if (!string.Equals(empty, f))
            {
                return f;
            }

            return string.Empty;
        }

        /// <summary>
        /// Adds a trigger that sets Popup.IsOpen to true while the given text box has focus. The
        /// binding uses the box as its Source, so it does not depend on the popup's DataContext.
        /// </summary>
        private void AddIsOpenTrigger(TriggerCollection triggers, TextBox txt)
        {
            var trigger = new DataTrigger
            {
                Binding = new Binding("IsFocused") { Source = txt },
                Value = true,
            };

            var setter = new Setter(Popup.IsOpenProperty, true);

            trigger.Setters.Add(setter);

            triggers.Add(trigger);
        }
    }
}
