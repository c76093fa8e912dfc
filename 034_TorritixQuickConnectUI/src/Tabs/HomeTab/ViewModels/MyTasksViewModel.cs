/*
 * Fills an observable task collection once, at construction, from a fixed list of six entries. The
 * wizard task is second and five TestTaskViewModel instances surround it.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ViewModels
{
    internal class MyTasksViewModel
    {
        public ObservableCollection<IMyTaskViewModel> Tasks { get; private set; }

        public MyTasksViewModel()
        {
            Tasks = new ObservableCollection<IMyTaskViewModel>();

            var tasks = BuildTaskList();

            foreach (var task in tasks)
            {
                Tasks.Add(task);
            }
        }

        /// <summary>
        /// The order here becomes the order in Tasks. The list is copied into the collection, so
        /// changing it later would not reach Tasks.
        /// </summary>
        private IList<IMyTaskViewModel> BuildTaskList()
        {
            List<IMyTaskViewModel> viewModels = new List<IMyTaskViewModel>();

            viewModels.Add(new TestTaskViewModel());
            viewModels.Add(new ConfigurateServiceDbTaskViewModel());            
            viewModels.Add(new TestTaskViewModel());
            viewModels.Add(new TestTaskViewModel());
            viewModels.Add(new TestTaskViewModel());
            viewModels.Add(new TestTaskViewModel());

            return viewModels;
        }
    }
}
