using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.AddStep;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    /// <summary>
    /// First page of adding a workflow step: copy a step of any workflow, or build a new step of
    /// a chosen kind. Choosing the kind gives the new step its settings and links the kind's pages
    /// (source, target, options) behind this page.
    /// </summary>
    public class AddWorkflowStepPageViewModel : ViewModelBase
    {
        private readonly WorkflowStepData _data;
        private readonly WizardPage _page;
        private bool _useExistingStep;
        private ExistingStepItem _existingSelectedStep;
        private SyncSettingsType _newStepType;

        public AddWorkflowStepPageViewModel(WorkflowStepData data, WizardPage page)
        {
            _data = data;
            _page = page;
            ExistingSteps = LocalConfiguration.Workflows
                .SelectMany(w => w.Steps.Select(s => new ExistingStepItem(w, s)))
                .ToList();
            NewStepType = SyncSettingsType.Provision;
        }

        public IList<ExistingStepItem> ExistingSteps { get; private set; }

        public IEnumerable<SyncSettingsType> StepTypes
        {
            get { return new[] { SyncSettingsType.Provision, SyncSettingsType.Update, SyncSettingsType.Deprovision }; }
        }

        /// <summary>
        /// A copied step needs no further pages.
        /// </summary>
        public bool UseExistingStep
        {
            get { return _useExistingStep; }
            set
            {
                _useExistingStep = value;
                LinkPages();
                Notify("UseExistingStep");
            }
        }

        public ExistingStepItem ExistingSelectedStep
        {
            get { return _existingSelectedStep; }
            set { _existingSelectedStep = value; Notify("ExistingSelectedStep"); }
        }

        public SyncSettingsType NewStepType
        {
            get { return _newStepType; }
            set
            {
                _newStepType = value;
                _data.Step.StepSyncSettings = CreateSettings(value);
                LinkPages();
                Notify("NewStepType");
            }
        }

        /// <summary>
        /// Copying needs a selected step.
        /// </summary>
        public override bool Validate()
        {
            if (UseExistingStep && ExistingSelectedStep == null)
            {
                SetError("ExistingSelectedStep", new ValidationErrorMessage("Step is not selected", "Select the step to copy."));
            }
            else
            {
                SetError("ExistingSelectedStep", null);
            }

            return base.Validate();
        }

        internal static SyncSettings CreateSettings(SyncSettingsType type)
        {
            switch (type)
            {
                case SyncSettingsType.Update:
                    return SyncSettingsFactory.CreateUpdateSyncSettings();
                case SyncSettingsType.Deprovision:
                    return SyncSettingsFactory.CreateDeprovisionSyncSettings();
                default:
                    return SyncSettingsFactory.CreateProvisionSyncSettings();
            }
        }

        private void LinkPages()
        {
            if (_useExistingStep)
            {
                _page.NextPage = null;
                return;
            }

            switch (_newStepType)
            {
                case SyncSettingsType.Update:
                    _page.NextPage = Chain(new Update_Page1(), new Update_Page2(), new Update_Page3());
                    break;
                case SyncSettingsType.Deprovision:
                    _page.NextPage = Chain(new Deprovision_Page1(), new Deprovision_Page2(), new Deprovision_Page3());
                    break;
                default:
                    _page.NextPage = Chain(new Provision_Page1(), new Provision_Page2(), new Provision_Page3());
                    break;
            }
        }

        /// <summary>
        /// The step's pages work on the step data; the wizard hands this page its own view model.
        /// </summary>
        private WizardPage Chain(params WizardPage[] pages)
        {
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i].DataContext = _data;
                if (i < pages.Length - 1)
                {
                    pages[i].NextPage = pages[i + 1];
                }
            }

            return pages[0];
        }

        /// <summary>
        /// A step of a workflow, offered for copying.
        /// </summary>
        public class ExistingStepItem
        {
            public ExistingStepItem(Workflow workflow, WorkflowStep step)
            {
                Step = step;
                DisplayName = string.Format("{0}: {1}", workflow.Name, step.Name);
            }

            public WorkflowStep Step { get; private set; }

            public string DisplayName { get; private set; }

            public override string ToString()
            {
                return DisplayName;
            }
        }
    }
}
