using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Runspaces;
using Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// the metadata of Cmdlet
    /// </summary>
    internal class ECCmdletSchema : Dictionary<string, SchemaAttribute>
    {
        /// <summary>
        /// Attribute names are matched case-insensitively, so two entries that differ only in case
        /// count as a duplicate key.
        /// </summary>
        public ECCmdletSchema(string cmd)
            : base(System.StringComparer.OrdinalIgnoreCase)
        {
            this.Command = cmd;
        }

        /// <summary>
        /// Cmdlet name in powershell
        /// all of the cmdlets are defined in ExchangeModel.json/ AD Configurationf file and corresponds to the ExchangeShell
        /// </summary>
        public string Command { get; set; }
    }

    /// <summary>
    /// the common Cmdlet 
    /// values of properties come from json
    /// </summary>
    internal class ECCmdletActivity : ECCmdletSchema
    {
        /// <summary>
        /// initiate the activity that contains the global input
        /// </summary>
        public ECCmdletActivity(string cmd)
            : base(cmd)
        {
            this.Input = new ECInputContext();
            this.Output = new ECOutputContext();

            #region Delegate_IsInvalidParameter

            // By default no parameter is rejected and the pre-execute step does nothing; both are
            // meant to be replaced per cmdlet.
            Delegate_IsInvalidParameter = new EC_IsInvalidParameter((parameterName, inputContext, classContext, activityName) =>
            {
                return false;
            });

            Delegate_PreExecute = new EC_PreExecuteHandler((AddCmd, context) => { });

            #endregion

        }
        private bool useParentId = false;
        /// <summary>
        /// whether the current cmdlet supports the parent
        /// </summary>
        public bool UseParentId
        {
            get { return this.useParentId; }
            set { this.useParentId = value; }
        }

        private string id;
        public string Id
        {
            // Falls back to the command name while no explicit id has been set; setting null
            // restores that fallback.
            get {if (this.id == null){ return this.Command; } return this.id; }
            set { this.id = value; }
        }

        
        private string name="DefaultName";
        /// <summary>
        /// name of the cmdlet
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public ECInputContext Input { get; set; }

        public ECOutputContext Output { get; set; }


        public EC_IsInvalidParameter Delegate_IsInvalidParameter { get; set; }

        public EC_PreExecuteHandler Delegate_PreExecute { get; set; }
    }
}
