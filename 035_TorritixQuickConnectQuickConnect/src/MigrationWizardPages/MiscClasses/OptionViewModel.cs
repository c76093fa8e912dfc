/*
 * Wraps one selectable choice for display: a fixed label, value, group name and optional
 * description, plus an IsSelected flag. OptionsGroup creates these objects and watches for
 * IsSelected becoming true so it can report the chosen value.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses
{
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

        public string DisplayName { get { return displayName; } }

        public string GroupName { get { return groupName; } }

        public string Description { get { return description; } }

        /// <summary>
        /// False for a null or empty description. Options added through the two-argument AddOption
        /// get string.Empty, so this is false for them.
        /// </summary>
        public bool DescriptionAvailable { get { return !string.IsNullOrEmpty(description); } }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Ignoring an assignment of the current value means no notification fires, so
                // OptionsGroup's callback does not run again for an option that is already
                // selected.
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
            return value;
        }
    }
}
