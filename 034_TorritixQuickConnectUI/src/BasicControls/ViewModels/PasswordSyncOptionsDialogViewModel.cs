using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.BasicControls.ViewModels
{
    /// <summary>
    /// dialog with password sync options, opens after user clicks "Add Dependent Object" button
    /// </summary>
    /// <example>
    /// <code>
    ///PasswordSyncOptionsDialog dialog = new PasswordSyncOptionsDialog(dependentRule);
    ///// set dialog options (that are not set in the PasswordSyncOptionsDialogViewModel) and show if needed
    /// </code>
    /// </example>
    public class PasswordSyncOptionsDialogViewModel : MultiTabEditPageViewModel
    {
        /// <summary>
        /// Extension for loading user script
        /// </summary>
        IExtensionAdapter ext;

        /// <summary>
        /// whether the action will be repeated indefinitely if an error occurs
        /// </summary>
        private bool isInfiniteRetryCount = true;

        /// <summary>
        /// Gets or sets a value indicating whether the action will be repeated indefinitely if an error occurs.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is infinite retry count; otherwise, <c>false</c>.
        /// </value>
        public bool IsInfiniteRetryCount 
        { 
            get
            {
                return isInfiniteRetryCount;
            }
            set
            {
                isInfiniteRetryCount = value;
            }
        }

        /// <summary>
        /// count of retries after failure
        /// </summary>
        private int retryCount = 0;

        /// <summary>
        /// Gets or sets count of retries after failure
        /// </summary>
        /// <value>
        /// The retry count.
        /// </value>
        public int RetryCount 
        { 
            get
            {
                return retryCount;
            }
            set
            {
                retryCount = value;
            }
        }

        /// <summary>
        /// rules for password transformation
        /// </summary>
        private AttributeGenerationRuleCollection attributeRules;

        /// <summary>
        /// Gets or sets the rules for password transformation.
        /// </summary>
        /// <value>
        /// The attribute rules.
        /// </value>
        public AttributeGenerationRuleCollection AttributeRules 
        { 
            get
            {
                return attributeRules;
            }
            set
            {
                attributeRules = value;
            }
        }

        /// <summary>
        /// Gets the current sync rule.
        /// </summary>
        /// <value>
        /// The current sync rule.
        /// </value>
        public PwdSyncRuleData Data
        {
            get { return pwdSyncRuleData; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether password transformation script will be executed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if password transformation script will be executed; otherwise, <c>false</c>.
        /// </value>
        public bool RunPwdTransformScript
        {
            get { return runPwdTransformScript; }
            set
            {
                runPwdTransformScript = value;
                Notify("RunPwdTransformScript");
            }
        }

        /// <summary>
        /// Gets password transformation script extension page.
        /// </summary>
        /// <value>
        /// The script extension page.
        /// </value>
        public QcExtensionPage ScriptExtensionPage
        {
            get { return scriptExtensionPage; }
        }
        /// <summary>
        /// extension with password transformation script
        /// </summary>
        private QcExtensionPage scriptExtensionPage;

        /// <summary>
        /// sync rule to edit
        /// </summary>
        private PwdSyncRuleData pwdSyncRuleData;

        /// <summary>
        /// is script execution on password sync enabled
        /// </summary>
        private bool runPwdTransformScript;

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordSyncOptionsDialogViewModel"/> class.
        /// </summary>
        /// <param name="pwdRule">sync rule to edit</param>
        public PasswordSyncOptionsDialogViewModel(PwdSyncRuleData pwdRule)
            : base()
        {
            this.pwdSyncRuleData = pwdRule;
            // The dialog edits a clone of the attribute rules, so the stored rule is unchanged
            // until Validate copies the clone back; closing without validating discards the edits.
            this.attributeRules = AttributeGenerationRuleUtils.Clone(this.pwdSyncRuleData.PasswordSyncRule.AttributeRules);
            this.retryCount = this.pwdSyncRuleData.PasswordSyncRule.RetryCount;
            // A stored retry count of 0 means infinite retries, so the infinite option starts
            // checked exactly when the stored count is 0.
            this.isInfiniteRetryCount = (this.retryCount == 0);

            SimpleDialogPage syncOptionsTab = new SimpleDialogPage();
            syncOptionsTab.DataContext = this;
            syncOptionsTab.ContentTemplate = Application.Current.FindResource("tab1Template") as DataTemplate;
            this.TabPages.Add("Password Sync Retry Options", syncOptionsTab);
            // The retry tab is added first and selected, so the dialog always opens on it whether
            // or not the script tab exists.
            this.SelectedTabPage = syncOptionsTab;

            this.runPwdTransformScript = pwdRule.PasswordSyncRule.RunPasswordTransformationExtension;
            // The extension pages are loaded before the script tab is built because that tab is
            // added only when at least one page comes back.
            IList<QcExtensionPage> scriptExtensionPages = LoadPowerShellScriptExtension();
            // Only the first page is used; any further pages returned by the adapter are ignored.
            this.scriptExtensionPage = scriptExtensionPages.FirstOrDefault();

            if (null != this.scriptExtensionPage)
            {
                SimpleDialogPage scriptOptionsTab = new SimpleDialogPage();
                scriptOptionsTab.DataContext = this;
                scriptOptionsTab.ContentTemplate = Application.Current.FindResource("tabScriptTemplate") as DataTemplate;
                this.TabPages.Add("Password Transformation Script", scriptOptionsTab);
            }

            SimpleDialogPage rulesOptionsTab = new SimpleDialogPage();
            rulesOptionsTab.DataContext = this;
            rulesOptionsTab.ContentTemplate = Application.Current.FindResource("tabLastTemplate") as DataTemplate;
            this.TabPages.Add("Rules To Modify Object Attributes", rulesOptionsTab);
        }

        /// <summary>
        /// Loads the password transformation script extension.
        /// </summary>
        /// <returns>qc extension page with password transformation script dialog</returns>
        private IList<QcExtensionPage> LoadPowerShellScriptExtension()
        {
            // This also stores the adapter in the field, which Validate reads later to get the
            // edited script configuration.
            this.ext = LocalConfiguration.ExtensionsManager.CreatePowerShellScriptExtensionAdapter();
            if (null != ext)
            {
                ExtensionCommand ecmd = this.pwdSyncRuleData.PasswordSyncRule.PasswordTransformationExtension;
                // With no stored script, the adapter keeps its own starting configuration.
                if (null != ecmd)
                {
                    ext.SetConfiguration(ecmd);
                }
                return ext.GetUIPages();
          }

            // Without an adapter an empty list is returned, so the caller's FirstOrDefault gives
            // null and the script tab is left out.
            return EmptyArray<QcExtensionPage>.Instance;
        }

        /// <summary>
        /// Validates the user input and fills in some of <see cref="PwdSyncRuleData"/> fields
        /// </summary>
        public override bool Validate()
        {
            bool toRet = true;

            // Infinite retries are saved as 0, the same value the constructor reads back as
            // infinite; the typed count is ignored while infinite is selected.
            this.pwdSyncRuleData.PasswordSyncRule.RetryCount = this.isInfiniteRetryCount ? 0 : this.retryCount;
            // The stored rule list is cleared and refilled from the edited copy, so it ends up
            // holding exactly the rules shown in the dialog.
            this.pwdSyncRuleData.PasswordSyncRule.AttributeRules.Clear();

            foreach (AttributeGenerationRule rule in this.AttributeRules)
            {
                this.pwdSyncRuleData.PasswordSyncRule.AttributeRules.Add(rule);
            }

            // The retry count, attribute rules and run flag are written before the script page is
            // validated, so they are saved even when Validate returns false.
            this.pwdSyncRuleData.PasswordSyncRule.RunPasswordTransformationExtension = this.runPwdTransformScript;
            if (null != this.scriptExtensionPage)
            {
                // The script configuration is taken from the adapter only when its page validates;
                // otherwise the stored script stays as it was and the dialog reports failure.
                if (this.scriptExtensionPage.Validate())
                {
                    if (null != this.ext)
                    {
                        ExtensionCommand script = this.ext.GetConfiguration();
                        this.pwdSyncRuleData.PasswordSyncRule.PasswordTransformationExtension = script;
                    }
                }
                else
                {
                    toRet = false;
                }
            }

            return toRet;
        }
    }
}
