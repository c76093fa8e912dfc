using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;
using System.Threading;
using Torritix.ValbeRia.Extensions.ScriptExtension;
using Torritix.QuickConnect.Extensions.ScriptExtension.ViewModels;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Extensions.ScriptExtension
{
    /// <summary>
    /// This class provides a simple PowerShell script host.
    /// </summary>
    internal class SimpleScriptHost :IDisposable
    {
        /// <summary>
        /// The script body is wrapped on its own lines so a first or last line of the script cannot
        /// join the surrounding text.
        /// </summary>
        private const string scriptTemplate = "\r\n  <scriptBody>\r\n";
        private Runspace runspace;

        public SimpleScriptHost()
        {
            // One runspace is opened per host and reused for every record, so variables and
            // functions a script defines persist between records until the host is disposed.
            runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();
        }

        public IList RunScript(string scriptBody)
        {
            return RunScript(scriptBody,null);
        }

        public IList RunScript(string scriptBody, Dictionary<string, object> args)
        {
            try
            {
                List<object> result = new List<object>();
                using(Pipeline pipeline = runspace.CreatePipeline())
                {
                    // setup arguments variables
                    if (args != null)
                    {
                        // Each variable is set by its own Set-Variable command placed before the
                        // script in the same pipeline, so the values exist when the script runs.
                        foreach (var pair in args)
                        {
                            Command com = new Command("Set-Variable");
                            com.Parameters.Add("name", pair.Key);
                            com.Parameters.Add("value", pair.Value);
                            pipeline.Commands.Add(com);
                        }
                    }

                    pipeline.Commands.AddScript(scriptTemplate.Replace("<scriptBody>", scriptBody));
                    System.Collections.ObjectModel.Collection<PSObject> resItems = pipeline.Invoke();
                    foreach(PSObject item in resItems)
                    {
                        if (item != null)
                        {
                            // ImmediateBaseObject unwraps the PSObject so callers see the original
                            // adapter or value; null items are dropped.
                            result.Add(item.ImmediateBaseObject);
                        }
                    }
                }
                return result;
            }
            catch(System.Management.Automation.RuntimeException re)
            {
                // wrap different script error exceptions into an ApplicationException
                throw new ApplicationException("script invocation exception", re);
            }
        }

        /// <summary>
        /// Parses without running anything; returns true with an empty message, or false with the
        /// parser error text.
        /// </summary>
        public KeyValuePair<bool,string> CheckScriptSyntax(string scriptBody)
        {
            KeyValuePair<bool, string> result = new KeyValuePair<bool, string>(true, String.Empty);
            CommandInvocationIntrinsics invokeCommand = ((EngineIntrinsics)runspace.SessionStateProxy.GetVariable("ExecutionContext")).InvokeCommand;
            try
            {
                invokeCommand.NewScriptBlock(scriptBody);
            }
            catch(System.Management.Automation.ParseException pe)
            {
                result = new KeyValuePair<bool, string>(false, pe.Message);
            }
            return result;

        }

        public void Dispose()
        {
            if(runspace != null)
            {
                runspace.Dispose();
                runspace = null;
            }
        }
    }

    /// <summary>
    /// This class implements QcExtenstion for PowerShell script
    /// </summary>
    [QcExtension("PowerShell script", "PowerShell Script", "PowerShell script description",
                  Torritix.QuickConnect.ServiceModel.ExtensionTargets.ValueGenerationRule | Torritix.QuickConnect.ServiceModel.ExtensionTargets.WorkflowStepHandler)]
    public class ScriptExtension : QcExtension, IDynamicParameters
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private SimpleScriptHost host;

        #region Defined parameters for extension

        [QcExtensionParameter]
        public string ScriptText
        {
            get
            {
                return _scriptText;
            }
            set
            {
                _scriptText = value;
            }
        }
        /// <summary>
        /// Gets or sets the custom extension parameters.
        /// </summary>
        public List<CustomParameter> CustomParameters
        {
            get
            {
                return _customParameters;
            }
            set
            {
                _customParameters = value;
            }
        }

        // default values for extension parameters
        private string _scriptText = null;
        private List<CustomParameter> _customParameters = new List<CustomParameter>();

        // end - defined parameters for extension

        #endregion

        #region Processing and pages

        /// <summary>
        /// Overriden virtual implementation of the BeginProcessing method
        /// </summary>
        public override void BeginProcessing()
        {
            // Closing first discards any runspace left from an earlier run, so each processing
            // pass starts without variables from the last one.
            CloseScriptHost();
            OpenScriptHost();
        }
        /// <summary>
        /// Overriden virtual implementation of the EndProcessing method
        /// </summary>
        public override void EndProcessing()
        {
            CloseScriptHost();
        }
        /// <summary>
        /// Overriden virtual implementation of the ProcessRecord method
        /// </summary>
        public override void ProcessRecord()
        {
            // optimize filling in the parameters dictionary
            Dictionary<string, object> pars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // first apply custom parameters - they take  a precedence
            foreach(CustomParameter pair in _customParameters)
            {
                // Custom parameters are added first and the common ones are skipped on a name
                // clash, so a custom parameter named, for example, "srcObj" hides the built-in
                // variable. Duplicate custom names throw here, and a null Value throws as well.
                pars.Add(pair.Name, pair.Value.Value);
            }
            // add all other parameters in the dictionary
            foreach(var pair in  CommonParametersFactory.CreateCommonParameters(this))
            {
                // add if name is not alraedy defined
                if (!pars.ContainsKey(pair.Key))
                {
                    pars.Add(pair.Key, pair.Value);
                }
            }

            // run the script
            IList objects = AssureScriptHost().RunScript(ScriptText, pars);

            // write all resulted objects to Powershell pipeline
            if (objects != null)
            {
                foreach (var obj in objects)
                {
                    // Adapters are unwrapped so the product receives its own SystemEntry rather
                    // than the script-facing wrapper.
                    if (obj != null && obj is SystemEntryAdapter)
                    {
                        // get the original SystemEntry instance from the adapter object
                        WriteObject(((SystemEntryAdapter)obj).SystemEntry);
                    }
                    else
                    {
                        WriteObject(obj);
                    }
                }
            }
        }

        /// <summary>
        /// This method allows to add additional pages to configuration wizard from QC UI. The extension page should derive from QcExtensionPage.
        /// Results to extension UI "drilldown" button 
        /// </summary>
        public override IList<QcExtensionPage> GetUIPages()
        {
            return new List<QcExtensionPage>
                            {
                                new FirstPage { DataContext = new FirstPageViewModel(this) }
                            };
        }

        public NLog.Logger Log
        {
            get
            {
                return log;
            }
        }

        #endregion


        [QcExtensionDisplayView]
        public string DisplayView
        {
            get
            {
                // Shows at most the first seven characters, so "$dstObj[...]" is displayed as
                // "<Generated by script($dstObj...)>".
                if (!String.IsNullOrEmpty(ScriptText))
                    return string.Format("<Generated by script({0}...)>", ScriptText.Length > 7 ? ScriptText.Substring(0, 7) : ScriptText);
                return null;
            }
        }

        /// <summary>
        /// Gets the source attribute names referenced by the script
        /// </summary>
        [QcExtensionUsedSourceAttributes]
        public QcAttributeNameCollection UsedSourceAttributes
        {
            get
            {
                QcAttributeNameCollection list = new QcAttributeNameCollection();
                // Detection is textual: the check is case-insensitive, and a script that names
                // srcObj only through another variable is not recognised.
                if (!String.IsNullOrEmpty(ScriptText))
                {
                    // run script analyzis if script is not empty
                    if (ScriptText.IndexOf("$srcObj", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        // $srcObj is found, so get all related attributes from source system
                        list.AddRange(GetUsedAttributesToCollection(ScriptText));
                    }
                }
                return list;
            }
        }
        /// <summary>
        /// Gets the target attribute names referenced by the script
        /// </summary>
        [QcExtensionUsedTargetAttributes]
        public QcAttributeNameCollection UsedTargetAttributes
        {
            get
            {
                QcAttributeNameCollection list = new QcAttributeNameCollection();
                if (!String.IsNullOrEmpty(ScriptText))
                {
                    // run script analyzis if script is not empty
                    if (ScriptText.IndexOf("$dstObj", StringComparison.OrdinalIgnoreCase) != -1 || ScriptText.IndexOf("$request", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        // $dstObj is found, so get all related attributes from destination system
                        list.AddRange(GetUsedAttributesToCollection(ScriptText));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Implementation of the SetDynamicParameters method
        /// </summary>
        public void SetDynamicParameters(IList<KeyValuePair<string, SecureValue>> parameters)
        {
            // Throws on a null list; replaces every existing custom parameter rather than merging.
            CustomParameters = parameters.Select(o => new CustomParameter { Name = o.Key, Value = o.Value }).ToList();
        }

        /// <summary>
        /// Implementation of the GetDynamicParameters method
        /// </summary>
        /// <returns>Dynamic parameters of the extension</returns>
        public IList<KeyValuePair<string, SecureValue>> GetDynamicParameters()
        {
            return CustomParameters.Select(o => new KeyValuePair<string, SecureValue>(o.Name, o.Value)).ToArray();
        }

        #region private methods

        private SimpleScriptHost AssureScriptHost()
        {
            return host ?? OpenScriptHost();
        }

        private SimpleScriptHost OpenScriptHost()
        {
            SimpleScriptHost scriptHost = new SimpleScriptHost();
            host = scriptHost;
            return scriptHost;
        }

        /// <summary>
        /// Dispose errors are swallowed so a failing runspace cannot stop processing from starting
        /// or ending; the field is cleared either way.
        /// </summary>
        private void CloseScriptHost()
        {
            if (host != null)
            {
                try
                {
                    host.Dispose();
                }
                catch
                {
                }
                host = null;
            }
        }

        /// <summary>
        /// Collects every double-quoted and then single-quoted literal; for example "mail" and 'cn'
        /// give { "mail", "cn" }. Duplicates and empty strings are kept, and escaped or nested
        /// quotes are not handled.
        /// </summary>
        private static string[] GetUsedAttributesToCollection(string scriptBody)
        {
            List<string> list = new List<string>();
            // Get all strings which are in quotes
            var regex = new Regex("\"(?'value'[^\"]*)\"");
            var matches = regex.Matches(scriptBody);
            foreach (Match match in matches)
            {
                var value = match.Groups["value"].Value;
                list.Add(value);
            }

            //Scripts may contains names that are in single quotes (it is in ldap filter for example)
            regex = new Regex("'(?'value'[^']*)'");
            matches = regex.Matches(scriptBody);
            foreach (Match match in matches)
            {
                var value = match.Groups["value"].Value;
                list.Add(value);
            }

            return list.ToArray();
        }

        #endregion
    }
}
