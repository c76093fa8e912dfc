using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// the cmdlet for a specific object type and specific operation. the values of properties depend on object type and operation. each of them are from the configuration file : XXXX_ExchangeModel.json
    /// 
    /// several cmdlets are able to be contained by a ECActivity
    /// </summary>
    internal class ECActivity : List<ECCmdletActivity>
    {
        /// <summary>
        /// Default identity rule: two objects are equal when their ObjectId values are equal.
        /// </summary>
        private static bool DefaultEqualsObject(ExchangeObject ex1, ExchangeObject ex2)
        {
            return ex1.ObjectId == ex2.ObjectId;
        }

        /// <summary>
        /// Replaceable through EqualsObject; without a replacement, comparisons fall back to
        /// ObjectId equality.
        /// </summary>
        private ECEqualsObject equalsObject = new ECEqualsObject(DefaultEqualsObject);

        /// <summary>
        /// initiate the activity that adding the global input
        /// </summary>
        public ECActivity()
        {
            this.Input = new ECInputContext();
            this.Output = new ECOutputContext();

            // The default predicate never reports a mismatch.
            IsNotMatch = new EC_IsNotMatch((context) =>
            {
                return false;
            });

        }
        /// <summary>
        /// initiate the activity that adding the global input and activity of Cmdlet
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="isReturnObjectId"></param>
        public ECActivity(string cmd, bool isReturnObjectId)
        {
            this.isReturnObjectId = isReturnObjectId;
            // This constructor always starts the list with one cmdlet, which the default-activity
            // lookups in ECObjectWorkflows read at index 0. The parameterless constructor adds
            // none and also leaves Delegate_PostExecute null.
            this.Add(new ECCmdletActivity(cmd));
            this.Input = new ECInputContext();
            this.Output = new ECOutputContext();

            IsNotMatch = new EC_IsNotMatch((context) =>
            {
                return false;
            });

            // The default post-execute step returns null, passing no converted output on.
            this.Delegate_PostExecute = new EC_PostExecuteHandler((obj, output, input) =>
            {
                return null;
            });
        }

        /// <summary>
        /// inject the parameters into the ECActivity according to the parameters of the ECWorkflow
        /// </summary>
        /// <param name="wf"></param>
        public void SetContext(ECWorkflow wf)
        {
            // Replaces this activity's own input with the workflow's input object, so every
            // activity set this way shares and changes one input; the workflow output is attached
            // to that shared input.
            this.Input = wf.Input;
            this.Input.WorkflowOutput = wf.WorkflowOutput;
        }

        public ECInputContext Input { get; set; }

        public ECOutputContext Output { get; set; }

        
        /// <summary>
        /// for the FOR-LOOP, indicates how to fill the parameter of the next Batch on the basis of the result of this Batch 
        /// </summary>
        public EC_IsNotMatch IsNotMatch { get; set; }

        /// <summary>
        /// for the FOR-LOOP, how to convert the output data after each Batch 
        /// </summary>
        public EC_PostExecuteHandler Delegate_PostExecute { get; set; }

        private bool isReturnObjectId = false;
        public bool IsReturnObjectId
        {
            get { return this.isReturnObjectId; }
            set { this.isReturnObjectId = value; }
        }

        private bool skipError = false;
        /// <summary>
        /// whether currrent Batch can be skipped when there are some erros 
        /// </summary>
        public bool SkipError
        {
            get { return this.skipError; }
            set { this.skipError = value; }
        }

        private bool ignoreEmptyActivity = false;
        /// <summary>
         /// for the FOR-LOOP, indicates the Source ID status. 
         /// true : stop the loop when come across the same Source ID
         /// false : skip the current record when come across the same Source ID
         /// </summary>
        public bool IgnoreEmptyActivity
        {
            get { return this.ignoreEmptyActivity; }
            set { this.ignoreEmptyActivity = value; }
        }

        private string sourceImportAttribute = null;
        /// <summary>
        /// the name of the source attribute
        /// </summary>
        public string SourceImportAttribute
        {
            get { return this.sourceImportAttribute; }
            set { this.sourceImportAttribute = value; }
        }

        private string targetImportAttribute = null;
        public string TargetImportAttribute
        {
            get { return this.targetImportAttribute; }
            set { this.targetImportAttribute = value; }
        }

        private bool isCustomActivity = false;
        /// <summary>
        /// whehter the activity is customer
        /// </summary>
        public bool IsCustomActivity
        {
            get { return this.isCustomActivity; }
            set { this.isCustomActivity = value; }
        }

        private bool isGetWithoutIdentity = false;

        /// <summary>
        /// whether hte pre-condition that stops current Activity is Identity is null
        /// </summary>
        public bool IsGetWithoutIdentity
        {
            get { return this.isGetWithoutIdentity; }
            set { this.isGetWithoutIdentity = value; }
        }

        /// <summary>
        /// compare two ExchangeObjects
        /// </summary>
        public ECEqualsObject EqualsObject
        {
            get { return this.equalsObject; }
            set { this.equalsObject = value; }
        }

        private bool onlyImportVirtualCompositeAttribute = false;
        
        /// <summary>
        /// if true, only external attributes will be returned. Call reimport workflow will reimport targetResult virtual attributes for the outmessage of import.
        /// </summary>
        public bool OnlyImportVirtualCompositeAttribute
        {
            get { return this.onlyImportVirtualCompositeAttribute; }
            set { this.onlyImportVirtualCompositeAttribute = value; }
        }

        private bool isForLoop = false;
        /// <summary>
        /// whether the Activity is a For-Loop
        /// </summary>
        public bool IsForLoop
        {
            get { return this.isForLoop; }
            set { this.isForLoop = value; }
        }

        private OperationType operation;
        /// <summary>
        /// the operation type of the Activity , the join-operationType of all ActivityCmdlet
        /// </summary>
        public OperationType Operation
        {
            get { return this.operation; }
            set { this.operation = value; }
        }
    }
}
