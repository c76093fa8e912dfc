/*
 * Builds a set of options that share one group name, and turns an option becoming selected into a
 * call to the callback with that option's value. AddOption subscribes the group to each new
 * option's PropertyChanged. GetOption finds an entry by its value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels
{
    /// <summary>
    /// Represents group of options
    /// </summary>
    internal class OptionsGroup<T>
    {
        /// <summary>
        /// Group options
        /// </summary>
        public List<OptionViewModel<T>> Options { get; private set; }

        /// <summary>
        /// A new Guid for each instance, so two groups never share a group name, even when their
        /// labels are the same.
        /// </summary>
        private string groupName = Guid.NewGuid().ToString();
        private Action<T> selectedChangeAction;

        public OptionsGroup(Action<T> selectedChangeAction)
        {
            this.Options = new List<OptionViewModel<T>>();
            this.selectedChangeAction = selectedChangeAction;
        }

        public void AddOption(string displayName, T value)
        {
            AddOption(displayName, String.Empty, value);
        }

        public void AddOption(string displayName, string description, T value)
        {
            var option = new OptionViewModel<T>(displayName, value, groupName, description);
            option.PropertyChanged += OptionPropertyChanged;
            Options.Add(option);
        }

        public OptionViewModel<T> GetOption(T value)
        {
            foreach (var option in this.Options)
            {
                // Uses default equality and returns the first match, or null when no option holds
                // that value.
                if (EqualityComparer<T>.Default.Equals(option.GetValue(), value))
                {
                    return option;
                }
            }

            return null;
        }

        void OptionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OptionViewModel<T> option = sender as OptionViewModel<T>;

            if (option != null)
            {
                // Deselection is ignored. Only the option that becomes selected reports, so the
                // callback hears each new choice once.
                if (option.IsSelected)
                {
                    this.selectedChangeAction(option.GetValue());
                }
            }
        }
    }    
}
