/*
 * Builds the list of steps offered when a workflow is run on demand, lets the user tick or untick
 * them, and remembers the unticked steps for that workflow. The constructor calls LoadSteps, which
 * marks each step as selected unless its id was stored as unselected, and flags whether a linked
 * connection pair with mapping rules covers it. SelectedAllOrNone and SelectionCommand both go
 * through DoSelection to set every step at once. Validate rejects a run with no selected step, and
 * otherwise stores the unselected ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    public class RunNowDialogViewModel : ViewModelBase
    {
        // For logging
        private static Logger _log = LogManager.GetCurrentClassLogger();

        private Workflow _workflow;
        /// <summary>
        /// Holds one entry per workflow step, in the same order as the workflow's Steps, which
        /// LoadSteps relies on when it sets entries by index.
        /// </summary>
        private List<RunStepMetaData> _steps;
        private bool _toSkipTestMode;

        private ICommand _selectionCommand;

        public List<RunStepMetaData> Steps
        {
            get
            {
                return _steps;
            }

            set
            {
                _steps = value;
                Notify("Steps");
            }
        }

        public bool ToSkipTestMode
        {
            get
            {
                return _toSkipTestMode;
            }

            set
            {
                _toSkipTestMode = value;
            }
        }

        public bool SelectedAllOrNone
        {
            get
            {
                // Also returns true when the list is empty.
                return Steps.All(s => s.IsSelectedForRun);
            }

            set
            {
                DoSelection(value);
            }
        }

        public ICommand SelectionCommand
        {
            get
            {
                // Created on first use and reused after that.
                if (_selectionCommand == null)
                {
                    _selectionCommand = new DelegateCommand<object>((p) =>
                        {
                            // The parameter's text must parse as a boolean, so "True" ticks every
                            // step and "False" clears every step.
                            DoSelection(Boolean.Parse(p.ToString()));
                        }
                    );
                }

                return _selectionCommand;
            }
        }

        public RunNowDialogViewModel(Workflow workflow)
        {
            // The workflow has to be set before LoadSteps runs, because LoadSteps reads its id and
            // steps.
            _workflow = workflow;
            LoadSteps();
        }

        private void DoSelection(bool isSelect)
        {
            Steps.ForEach(s => s.IsSelectedForRun = isSelect);
        }

        public override bool Validate()
        {
            // Any step was selected for run
            if (!Steps.Where(s => s.IsSelectedForRun).Any())
            {
                QCMessageBox.Show("Select at least one step to execute", "Configuration error");
                return false;
            }

            // Reached only when at least one step is ticked.
            SaveUnSelectedRunSteps();
            return true;
        }

        private void LoadSteps()
        {
            // These ids are treated as the steps to leave unticked, so a step with no stored id
            // starts ticked.
            IEnumerable<Guid> unSelectedStepIds = UserSettingsManager.GetSelectedStepsForWorkflow(_workflow.Id);

            List<RunStepMetaData> steps = new List<RunStepMetaData>();
            foreach (WorkflowStep workflowStep in _workflow.Steps)
            {
                steps.Add(new RunStepMetaData()
                {
                    SourceStep = workflowStep,
                    IsSelectedForRun = !unSelectedStepIds.Contains(workflowStep.Id)
                });
            }

            LinkedConnectionsPair[] connectionsPairs = null;
            try
            {
                connectionsPairs = LocalConfiguration.GetLinkedConnectionsPairs();
                // Walks the workflow's steps by index so that entry i of the new list matches step
                // i.
                for (int i = 0; i < _workflow.Steps.Count; i++)
                {
                    WorkflowStep workflowStep = _workflow.Steps[i];
                    Guid sourceConnectionId = workflowStep.SourceConnectionId;
                    Guid targetConnectionId = workflowStep.TargetConnectionId;
                    // A step counts as mapped when a pair links its two connections in either
                    // order and has an object type pair that matches the step's source and target
                    // types and holds at least one mapping rule.
                    steps[i].IsMappingConfigured = connectionsPairs.Where(p => (
                        // Having pair with appropriate IDs and order
                        (p.Connection1Id == sourceConnectionId && p.Connection2Id == targetConnectionId) ||
                        (p.Connection1Id == targetConnectionId && p.Connection2Id == sourceConnectionId)) &&
                        // Having pair with appropriate object types
                        p.LinkedObjectTypePairs.Any(t => t.ObjectType[sourceConnectionId].Equals(workflowStep.SourceObjectType) &&
                        t.ObjectType[targetConnectionId].Equals(workflowStep.TargetObjectType) &&
                        // ... and mapping rules
                        t.MappingRules.Count() > 0)).Any();
                }
            }
            catch (Exception ex)
            {
                // On failure, steps not yet checked keep their default mapping flag, and the list
                // is still assigned below.
                _log.WarnException("Can't get list of linked connections pairs", ex);
            }
            Steps = steps;
        }

        private void SaveUnSelectedRunSteps()
        {
            // With steps A, B and C where B and C are unticked, this stores "idB;idC", and an
            // empty string when every step is ticked.
            string unSelected = string.Join(";", Steps.Where(s => !s.IsSelectedForRun).Select(s => s.SourceStep.Id.ToString()).ToArray());
            UserSettingsManager.SaveSelectedStepsForWorkflow(_workflow.Id, unSelected);
        }
    }
}
