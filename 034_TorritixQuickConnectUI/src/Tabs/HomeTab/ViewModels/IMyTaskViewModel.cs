namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ViewModels {
    /// <summary>
    /// Basic interface for my task view model.
    /// </summary>
    internal interface IMyTaskViewModel {
        /// <summary>
        /// Gets a string that is the name of the task.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a boolean that indicates whether the view model is
        /// in an active state.
        /// </summary>
        bool IsActive { get; }
    }
}
