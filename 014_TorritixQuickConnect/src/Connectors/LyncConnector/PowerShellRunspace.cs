/*
 * Holds one remote runspace opened over WS-Management and runs single commands on it. OpenRemote
 * replaces any existing session with a new one using Basic authentication. Execute builds one
 * Command from a parameter map and invokes it in its own pipeline. It turns any error-stream
 * records into an exception. Execute(string, …) works only between OpenRemote and CloseRemote,
 * while remoteRunspace is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;

namespace Torritix.QuickConnect.Connectors.LyncConnector
{
    public class PowerShellRunspace
    {
        // Fields
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private const string shellUri = "http://schemas.microsoft.com/powershell/Microsoft.Powershell";
        private Runspace remoteRunspace;

        public PowerShellRunspace()
        {
            this.remoteRunspace = null;
        }

        public void OpenRemote(PSCredential creds, string url, PSSessionOption options1)
        {
            this.CloseRemote();
            // The shell URI selects the default PowerShell session configuration on the remote
            // host.
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(url), shellUri, creds);
            connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

            this.remoteRunspace = RunspaceFactory.CreateRunspace(connectionInfo);
            this.remoteRunspace.Open();
        }

        /// <summary>
        /// Setting the field to null makes repeated calls do nothing.
        /// </summary>
        public void CloseRemote()
        {
            if (this.remoteRunspace != null)
            {
                this.remoteRunspace.Close();
                this.remoteRunspace = null;
            }
        }

        /// <summary>
        /// Only parameter names are logged, never values. With a null map the command runs without
        /// parameters and no debug line is written.
        /// </summary>
        public Collection<PSObject> Execute(Runspace runspace, string command, Dictionary<string, object> parameters)
        {

            string parameterNames = string.Empty;

            Command cmd = new Command(command);
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    if (!string.IsNullOrEmpty(parameterNames))
                    {
                        parameterNames += ",";
                    }
                    parameterNames += parameter.Key;

                    cmd.Parameters.Add(parameter.Key, parameter.Value);
                }
                log.Debug("PoSh Execute: {0}({1})", command, parameterNames);
            }        

            using (Pipeline pipeline = runspace.CreatePipeline())
            {
                pipeline.Commands.Add(cmd);
                Collection<PSObject> result = pipeline.Invoke();

                // Every error record is logged, but only the first one becomes the exception
                // message, and any results returned alongside the errors are discarded.
                if (pipeline.Error != null && pipeline.Error.Count > 0)
                {
                    var errorResult = pipeline.Error.ReadToEnd();

                    foreach (var err in errorResult)
                    {
                        log.Error(err);
                    }

                    throw new Exception(errorResult[0].ToString());
                }
                return result;
            }
        }

        public Collection<PSObject> Execute(string command, Dictionary<string, object> parameters)
        {
            return Execute(remoteRunspace, command, parameters);
        }
    }
}
