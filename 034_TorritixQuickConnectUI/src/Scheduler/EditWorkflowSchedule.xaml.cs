using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Scheduler
{
    /// <summary>
    /// Dialog that edits a workflow's schedule (a SchedulerWorkflowEditData).
    /// </summary>
    public partial class EditWorkflowSchedule : DialogPage
    {
        public EditWorkflowSchedule()
        {
            InitializeComponent();
        }
    }
}
