/*
 * Builds the HTML body of a workflow-run report email as one string: a head with styles, a header
 * table with a status image, result text, times and service name, then one counters table per
 * step, then closing tags. Status images are referenced by cid: URLs, and the bitmaps behind them
 * are kept as streams keyed by those ids, so a caller can check which ids a body references with
 * HasImage and fetch the matching stream with GetImageById. GetHtmlForWorkflowRun drives the other
 * builders; the public table helpers must be used as start, rows, then finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.Server
{
    internal static class MailHtmlBuilder
    {
        private const string IMG_FAIL_SMALL = "statusFailSmallId";
        private const string IMG_SUCC = "statusSuccId";
        private const string IMG_FAIL = "statusFailId";
        private const string IMG_PART = "statusPartId";
        /// <summary>
        /// Each bitmap is converted once, in the static initializer, to a stream held for the life
        /// of the process; every caller of GetImageById gets that same stream object.
        /// </summary>
        private static Dictionary<String, MemoryStream> IMAGES = new Dictionary<String, MemoryStream> { {IMG_FAIL_SMALL, ImageHelper.GetStreamFromBitmap(Properties.Resources.statusFailSmall)},
                                                                                                        {IMG_SUCC, ImageHelper.GetStreamFromBitmap(Properties.Resources.statusSuccess)},
                                                                                                        {IMG_FAIL, ImageHelper.GetStreamFromBitmap(Properties.Resources.statusFail)},
                                                                                                        {IMG_PART, ImageHelper.GetStreamFromBitmap(Properties.Resources.statusPartialSuccess)},
                                                                                                      };
        
        /// <summary>
        /// Copy of the four image ids taken when the class initializes; changing this list does not
        /// change IMAGES.
        /// </summary>
        public static List<String> IMAGE_IDs = new List<String>(IMAGES.Keys);

        /// <summary>
        /// Each StepStatuses entry's StepId must resolve through workflow.Steps; steps are rendered
        /// in StepStatuses order, each with its own counters table.
        /// </summary>
        public static string GetHtmlForWorkflowRun(Workflow workflow, WorkflowStatus workflowStatus, String serviceName)
        {
            var sb = new StringBuilder();

            // An error message means Failed; without one, any step with error counters gives
            // PartialSuccess, shown as "partially succeeded"; otherwise Success.
            var runStatus = String.IsNullOrEmpty(workflowStatus.ErrorMessage) ? (workflowStatus.StepStatuses.Any(stepStatus => QcCounterCollectionUtils.HasErrorCounters(stepStatus.Counters)) ? RunStatus.PartialSuccess : RunStatus.Success) : RunStatus.Failed;

            sb.Append(GetStartPart());
            // Started and Finished both receive DateTime.Now evaluated on this line, so both show
            // the moment the body is built.
            sb.Append(GetWorkflowResultHeaderPart(runStatus, DateTime.Now, DateTime.Now, serviceName, workflowStatus.ErrorMessage));
            foreach (var stepStatus in workflowStatus.StepStatuses)
            {
                sb.Append(GetStepWithCounters(workflow.Steps[stepStatus.StepId], stepStatus));
            }
            sb.Append(GetFinishPart());

            return sb.ToString();
        }

        #region Html elements

        /// <summary>
        /// Returns the markup from the html tag through the opening body tag; the xxx class styles
        /// the counters tables, giving even rows a grey background and cells borders only on top
        /// and bottom.
        /// </summary>
        private static string GetStartPart()
        {
            var sb = new StringBuilder();

            var htmlOpenTag = "<html lang=\"en\" xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta charset=\"utf-8\"/>";
            var htmlStyleTag = @"<style>
                body, td, tr, span
                { 
                    font-family:Verdana;
                    font-size:12;
                    color: #006699;
                }

                .xxx th
		        {
			        color: #808080;
			        text-align: left;
				    font-weight:normal;
			        padding: 3px; 
                }

                .xxx td
		        {
			        border-top: 1px solid #808080;
			        border-bottom: 1px solid #808080;
			        padding: 3px; 
			        padding-right: 50px;
		        }

		        .xxx tr
		        {
			        background-color: #FFFFFF;
		        }

		        table.xxx
		        {
			        width: 700px;
			        border-collapse: collapse;
		        }

                .xxx tr:nth-child(even) 
                {
                    background-color: #BABABA;
                }
	        </style>";
            // The head is closed after the style block and the body opened; GetFinishPart supplies
            // the matching closing tags.
            var htmlOpenBodyTag = "</head><body>";
            sb.Append(htmlOpenTag);
            sb.Append(htmlStyleTag);
            sb.Append(htmlOpenBodyTag);

            return sb.ToString();
        }

        /// <summary>
        /// errorText is printed only for Failed, and a null value concatenates as empty;
        /// GetHtmlForWorkflowRun reaches Failed only from a non-empty ErrorMessage, which it passes
        /// here.
        /// </summary>
        private static string GetWorkflowResultHeaderPart(RunStatus runStatus, DateTime startedDate, DateTime finishedDate, String qcService, string errorText = null)
        {
            var sb = new StringBuilder();

            // PartialSuccess selects the partial image and text, Success the success ones, and
            // anything else the failure ones.
            sb.Append(@"<table style=""width: 700px; padding: 10px; background-color: #FFF7B4;"">" +
                    @"<tr>" +
                    @"<td width=""55""> " +
                    (runStatus == RunStatus.PartialSuccess ? GetImage(IMG_PART) : runStatus == RunStatus.Success ? GetImage(IMG_SUCC) : GetImage(IMG_FAIL))
                    + "</td>" +
                    @"<td style=""font-size:16;"">Synchronization steps " +
                    (runStatus == RunStatus.PartialSuccess ? "partially succeeded" : runStatus == RunStatus.Success ? "successfully completed" : "aborted")
                    + "</td>" +
                    "</tr>");

            if (runStatus == RunStatus.Failed)
            {
                sb.Append(@"<tr><td/><td><span style=""color: #000000;"">" + errorText + "</span></td></tr>");
            }

            // DateTime values are concatenated through ToString, so their format follows the
            // current culture.
            sb.Append(
                    @"<tr>" +
                    @"<td/>" +
                    @"<td>" +
                    @"<span style=""color: #808080;"">Started:</span><span style=""margin-left: 4px;"">" + startedDate + "</span>" +
                    @"<span style=""margin-left: 17px; color: #808080;"">Finished:</span><span style=""margin-left: 4px;"">" + finishedDate + "</span>" +
                    "</td>" +
                    "</tr>" +
                    @"<tr>" +
                    @"<td/>" +
                    @"<td>" +
                    @"<span style=""color: #808080;"">Quick Connect Service:</span><span style=""margin-left: 4px;"">" + qcService + "</span>" +
                    "</td>" +
                    "</tr>" +
                    @"</table>");

            return sb.ToString();
        }

        /// <summary>
        /// Opens a six-column table: caption, source value, source errors, a narrow spacer, target
        /// value, target errors; each side's header spans its value and error columns. tbody stays
        /// open until GetFinishCountersTable.
        /// </summary>
        public static string GetStartCountersTable(String srcConnection, String targetConnection)
        {
            return @"<table class=""xxx"">" +
                        string.Format(@"<thead><tr><th width=""290px""/><th colspan=""2"" width=""200px"">Source: {0}</th><th width=""10px""/><th colspan=""2"" width=""200px"">Target: {1}</th></tr></thead><tbody>", srcConnection, targetConnection);
        }

        public static string GetFinishCountersTable()
        {
            return "</tbody></table>";
        }

        public static string GetFinishPart()
        {
            return @"</body></html>";
        }

        /// <summary>
        /// Rows are emitted in a fixed order, one per counter kind, each counter looked up by its
        /// type plus the source or target connection id.
        /// </summary>
        public static string GetStepWithCounters(WorkflowStep step, WorkflowStepStatus stepStatus)
        {
            var sb = new StringBuilder();

            sb.AppendFormat(@"<div style=""margin-top: 30px;color: #006699""> <b>{0}</b></div>", step.DisplayName);
            sb.Append(GetStartCountersTable(stepStatus.SourceConnectionName, stepStatus.TargetConnectionName));

            // These out variables are reused from row to row; C# requires each TryGetValue to
            // assign them, so every row reads only the values fetched just before it.
            IQcCounter srcValue;
            IQcCounter targetValue;
            IQcCounter srcPotentialError;
            IQcCounter targetPotentialError;

            var counters = stepStatus.Counters;
            var source = step.SourceConnectionId;
            var target = step.TargetConnectionId;

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, source), out srcValue);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, target), out targetValue);
            sb.Append(GetStepCountersLine("Processed objects:", GetVal(srcValue), GetVal(targetValue)));

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, source), out srcValue);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, target), out targetValue);
            sb.Append(GetStepCountersLine("Objects not meeting scope conditions:", GetVal(srcValue), GetVal(targetValue)));

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.MappedObjects, source), out srcValue);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.MappedObjects, target), out targetValue);
            sb.Append(GetStepCountersLine("Mapped objects:", GetVal(srcValue), GetVal(targetValue)));

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.NotFilteredObjects, source), out srcValue);
            // Ambiguity counts fill the error columns of the Objects to map row and show only when
            // above zero; for example, 3 ambiguous source objects add the small fail image and 3
            // Errors beside the source value.
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, source), out srcPotentialError);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.NotFilteredObjects, target), out targetValue);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, target), out targetPotentialError);
            sb.Append(GetStepCountersLine("Objects to map:", GetVal(srcValue), GetVal(targetValue), GetVal(srcPotentialError), GetVal(targetPotentialError)));

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, source), out srcValue);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, target), out targetValue);
            sb.Append(GetStepCountersLine("Not mapped objects:", GetVal(srcValue), GetVal(targetValue)));

            // Here targetPotentialError holds the test-mode operations count, shown as the target
            // value, and targetValue holds creation errors, shown in the target error column; the
            // source value is passed as null with useNullAsZero1 false, so its cell stays empty.
            // The caption follows the sync type: Provision, Deprovision, otherwise update.
            counters.TryGetValue(WellKnownCounterDescriptors.TestModeOperationsCounterDescriptor, out targetPotentialError);
            counters.TryGetValue(WellKnownCounterDescriptors.OperationCreationErrorsCounterDescriptor, out targetValue);
            sb.Append(GetStepCountersLine(step.StepSyncSettings.Type == SyncSettingsType.Provision ?
                                            "Objects to be provisioned:" : step.StepSyncSettings.Type == SyncSettingsType.Deprovision ?
                                            "Objects to be deprovisioned:" : "Objects to be updated:", null,
                                            GetVal(targetPotentialError), null, GetVal(targetValue), false, true));

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.SuccessOperations, source), out srcValue);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.SuccessOperations, target), out targetValue);
            // makeZeroIfNull turns a missing success counter into 0 before it reaches
            // GetStepCountersLine.
            sb.Append(GetStepCountersLine("Objects mapped in this run:", GetVal(srcValue, true), GetVal(targetValue, true)));

            // Same layout as the earlier operations row: successful operations as the target
            // value, failed ones as target errors.
            counters.TryGetValue(WellKnownCounterDescriptors.SuccessOperationsCounterDescriptor, out targetPotentialError);
            counters.TryGetValue(WellKnownCounterDescriptors.FailedOperationsCounterDescriptor, out targetValue);
            sb.Append(GetStepCountersLine(step.StepSyncSettings.Type == SyncSettingsType.Provision ?
                                            "Objects provisioned in this run:" : step.StepSyncSettings.Type == SyncSettingsType.Deprovision ?
                                            "Objects deprovisioned in this run:" : "Objects updated in this run:", null,
                                            GetVal(targetPotentialError), null, GetVal(targetValue), false, true));
            
            sb.Append(GetFinishCountersTable());

            return sb.ToString();
        }

        /// <summary>
        /// Rewinds the shared stream to position 0 before returning it, so a reader starts at the
        /// image's first byte; an unknown id gives null.
        /// </summary>
        public static MemoryStream GetImageById(string id)
        {
            if (IMAGES.ContainsKey(id))
            {
                var ms = IMAGES[id];
                ms.Seek(0, SeekOrigin.Begin);
                return ms;
            }
            return null;
        }

        /// <summary>
        /// Matches the exact tag text GetImage builds, so only tags made by this class are found.
        /// </summary>
        public static bool HasImage(string html, string imgId)
        {
            return html.Contains(GetImage(imgId));
        }

        /// <summary>
        /// A present counter yields its Value; a missing one yields null, or 0 when makeZeroIfNull
        /// is set.
        /// </summary>
        private static int? GetVal(IQcCounter counter, bool makeZeroIfNull = false)
        {
            int? ret = null;
            if (counter != null)
            {
                ret = counter.Value;
            }
            else
            {
                if (makeZeroIfNull)
                {
                    ret = 0;
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds one six-cell row matching the table header. A null value becomes 0 when its
        /// useNullAsZero flag is set, otherwise an empty cell, since null concatenates as empty
        /// text. Error cells get the small fail image and count only above zero: val1 4 with
        /// valError1 2 renders 4, then the image and 2 Errors; valError1 0 leaves that cell empty.
        /// </summary>
        private static string GetStepCountersLine(string caption, int? val1, int? val2, int? valError1 = null, int? valError2 = null, bool useNullAsZero1 = true, bool useNullAsZero2 = true)
        {
            var hasError1 = valError1.HasValue && valError1.Value > 0;
            var hasError2 = valError2.HasValue && valError2.Value > 0;

            if (useNullAsZero1 && !val1.HasValue)
            {
                val1 = 0;
            }

            if (useNullAsZero2 && !val2.HasValue)
            {
                val2 = 0;
            }

            return @"<tr><td style=""color:#000000"">" + caption + "</td><td>" + val1 + "</td><td>" +
                                                                                (hasError1
                                                                                    ? @"<div style=""margin-left: 15px;"">"
                                                                                      + GetImage(IMG_FAIL_SMALL) +
                                                                                            valError1.Value + " Errors</div>"
                                                                                    : "") +
                                                                                              "</td><td/><td>" + val2 +
                                                                                                                                    "</td><td>" +
                                                                                                                                    (hasError2
                                                                                                                                        ? @"<div style=""margin-left: 15px;"">"
                                                                                                                                          + GetImage(IMG_FAIL_SMALL) +
                                                                                                                                                valError2.Value +
                                                                                                                                                      " Errors</div>"
                                                                                                                                        : "") +
                                                                                                                                          "</td></tr>";
        }

        /// <summary>
        /// The cid: scheme refers to a MIME part by its content id, so the id here must equal the
        /// content id under which the matching image stream is attached.
        /// </summary>
        private static string GetImage(string imgId)
        {
            return string.Format(@"<img src=""cid:{0}""/>", imgId);
        }
        #endregion
    }
}
