/*
 * Holds one selectable entry in an option list. Its label, optional description, group name and
 * typed value are fixed at construction, and IsSelected is its only changing state that raises
 * notifications. OptionsGroup creates these entries and listens for IsSelected changes to learn
 * which value was chosen.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels
{
    /// <summary>
    /// Option view model.
    /// </summary>
    /// <typeparam name="TValue">Option value type</typeparam>
    internal class OptionViewModel<TValue> : ViewModelBase
    {
        private readonly string displayName;
        private readonly TValue value;
        private readonly string groupName;
        private readonly string description;
        private bool isSelected;

        public OptionViewModel(string displayName, TValue value, string groupName, string description)
        {
            this.displayName = displayName;
            this.value = value;
            this.groupName = groupName;
            this.description = description;
        }

        public string DisplayName
        {
            get { return this.displayName; }
        }

        public string GroupName
        {
            get { return this.groupName; }
        }

        public string Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// True only for a non-null, non-empty description. The AddOption overload without a
        /// description passes String.Empty, so it gives false.
        /// </summary>
        public bool DescriptionAvailable
        {
            get { return !string.IsNullOrEmpty(description); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Setting the same value again returns without a notification, so listeners hear
                // only real changes. Setting true twice calls the group's callback once.
                if (value == isSelected)
                {
                    return;
                }

                isSelected = value;
                Notify("IsSelected");
            }
        }

        internal TValue GetValue()
        {
            return this.value;
        }
    }
}
