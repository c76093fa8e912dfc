/*
 * Groups options over values of type T and calls a callback with the value of whichever option
 * becomes selected. Every option in one instance shares a group name that is new for each
 * instance, which keeps the options of different groups apart.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses
{
    internal class OptionsGroup<T>
    {
        private Action<T> selectedChangeAction;
        public List<OptionViewModel<T>> Options { get; private set; }

        /// <summary>
        /// A fresh GUID for each instance, so two groups do not share a group name.
        /// </summary>
        private string groupName = Guid.NewGuid().ToString();

        public OptionsGroup(Action<T> selectedChangeAction)
        {
            Options = new List<OptionViewModel<T>>();
            this.selectedChangeAction = selectedChangeAction;
        }

        public void AddOption(string displayName, T value)
        {
            AddOption(displayName, string.Empty, value);
        }

        public void AddOption(string displayName, string description, T value)
        {
            var option = new OptionViewModel<T>(displayName, value, groupName, description);
            option.PropertyChanged += OptionPropertyChanged;
            Options.Add(option);
        }

        public OptionViewModel<T> GetOption(T value)
        {
            foreach (var option in Options)
            {
                // Uses the default equality for T and returns the first matching option, or null
                // when none matches.
                if (EqualityComparer<T>.Default.Equals(option.GetValue(), value))
                {
                    return option;
                }
            }

            return null;
        }

        private void OptionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var optionVM = sender as OptionViewModel<T>;
            // Runs on any property change of an option, but acts only while that option is
            // selected. Deselecting the previous option therefore triggers nothing.
            if (optionVM != null && optionVM.IsSelected)
            {
                selectedChangeAction.Invoke(optionVM.GetValue());
            }
        }
    }
}
