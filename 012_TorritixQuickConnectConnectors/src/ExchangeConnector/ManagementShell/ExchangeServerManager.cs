/*
 * Runs Exchange management commands in an ExchangeConnection's runspace and turns the results into
 * ExchangeObjects or plain values. GetObjects is the shared path: it builds a single command with
 * its parameters, invokes it, and yields each result converted by ConverHelprer.
 * GetExchnageServerInfo and GetDefaultDomainControlers both consume it.
 * GetDefaultDomainControlers2007 instead runs a script that reads a static settings instance. It
 * then applies the same collect-and-deduplicate steps to differently named properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Collections;
using System.IO;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell
{
    class ExchangeServerManager
    {
        /// <summary>
        /// Returns the first result whose Fqdn or Identity equals fqdn, ignoring case. If none
        /// matches, it returns ExchangeVersion.None with an empty domain and a null path. The Fqdn,
        /// Identity, AdminDisplayVersion and Domain keys must be present with non-null values, or
        /// the indexer or ToString throws.
        /// </summary>
        public ExchangeServerInfo GetExchnageServerInfo(ExchangeConnection connection, string fqdn)
        {
            Dictionary<string, object> pars = new Dictionary<string, object>();
            pars.Add("Identity", fqdn);

            // Because GetObjects is an iterator, returning from inside this loop disposes the
            // enumerator, and with it the PowerShell instance.
            foreach (ExchangeObject obj in GetObjects(connection, "Get-ExchangeServer", pars))
            {
                if (obj.Properties["Fqdn"].ToString().ToLower() == fqdn.ToLower() ||
                    obj.Properties["Identity"].ToString().ToLower() == fqdn.ToLower())
                {
                    string dataPath = null;

                    if (obj.Properties.ContainsKey("DataPath"))
                    {
                        dataPath = obj.Properties["DataPath"].ToString();
                        // GetDirectoryName removes the last path segment, so "D:\Ex\Data" becomes
                        // "D:\Ex".
                        dataPath = Path.GetDirectoryName(dataPath);
                    }

                    return new ExchangeServerInfo(
                        ExchangeServerDefinition.ParseExchangeVersion(obj.Properties["AdminDisplayVersion"].ToString()),
                        obj.Properties["Domain"].ToString(),
                        dataPath);
                }
            }

            return new ExchangeServerInfo(
                        ExchangeVersion.None,
                        string.Empty,
                        null);
        }

        /// <summary>
        /// Builds the list in a fixed order: the global catalog, then the configuration controller
        /// if it is new, then each preferred controller not already present. Comparison is exact
        /// and case-sensitive. For example, a catalog "dc1", a configuration controller "dc1" and
        /// preferred ["dc2","dc1"] give ["dc1","dc2"]. A missing property key throws
        /// KeyNotFoundException.
        /// </summary>
        public List<string> GetDefaultDomainControlers(ExchangeConnection connection)
        {
            List<string> dcs = new List<string>();

            foreach (ExchangeObject objSetting in GetObjects(connection, "Get-ADServerSettings", null))
            {
                object obj = objSetting.Properties["DefaultGlobalCatalog"];

                if (obj != null && obj.ToString() != string.Empty)
                    dcs.Add(obj.ToString());

                obj = objSetting.Properties["DefaultConfigurationDomainController"];

                if (obj != null && obj.ToString() != string.Empty && !dcs.Any(x => x == obj.ToString()))
                    dcs.Add(obj.ToString());

                // DefaultPreferredDomainControllers is a PSObject
                PSObject defaultPreferredDCs = objSetting.Properties["DefaultPreferredDomainControllers"] as PSObject;
                if (defaultPreferredDCs != null)
                {
                    // Preferred controllers are read only when the wrapped object is an ArrayList;
                    // any other base type contributes nothing.
                    ArrayList arrayList = defaultPreferredDCs.BaseObject as ArrayList;
                    if (arrayList != null)
                    {
                        foreach (object item in arrayList.ToArray())
                        {
                            if (item.ToString() != string.Empty && !dcs.Any(x => x == item.ToString()))
                                dcs.Add(item.ToString());
                        }
                    }
                }
            }

            return dcs;
        }

        /// <summary>
        /// Get default Domain control for Exchange 2007.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public List<string> GetDefaultDomainControlers2007(ExchangeConnection connection)
        {
            List<ExchangeObject> objSettingList = new List<ExchangeObject>();

            using (PowerShell powershell = PowerShell.Create())
            {
                powershell.Runspace = connection.Runspace;
                powershell.AddScript(@"[Microsoft.Exchange.Data.Directory.AdminSessionADSettings]::Instance");

                var results = powershell.Invoke();

                foreach (PSObject result in results)
                {
                    if (result == null)
                        continue;

                    objSettingList.Add(
                        ConverHelprer.ConverPSObjectToExchangeObject(result, "ObjectID", "ExchangeServer"));
                }
            }

            // Uses the same ordering and de-duplication as GetDefaultDomainControlers, applied to
            // the property names without the "Default" prefix.
            List<string> dcs = new List<string>();

            foreach (var objSetting in objSettingList)
            {
                object obj = objSetting.Properties["PreferredGlobalCatalog"];

                if (obj != null && obj.ToString() != string.Empty)
                    dcs.Add(obj.ToString());

                obj = objSetting.Properties["ConfigurationDomainController"];

                if (obj != null && obj.ToString() != string.Empty && !dcs.Any(x => x == obj.ToString()))
                    dcs.Add(obj.ToString());

                // PreferredDomainControllers is a PSObject
                PSObject defaultPreferredDCs = objSetting.Properties["PreferredDomainControllers"] as PSObject;
                if (defaultPreferredDCs != null)
                {
                    ArrayList arrayList = defaultPreferredDCs.BaseObject as ArrayList;
                    if (arrayList != null)
                    {
                        foreach (object item in arrayList.ToArray())
                        {
                            if (item.ToString() != string.Empty && !dcs.Any(x => x == item.ToString()))
                                dcs.Add(item.ToString());
                        }
                    }
                }
            }

            return dcs;
        }

        /// <summary>
        /// Run a cmdlet and return its results as Exchange objects
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="cmdltName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual IEnumerable<ExchangeObject> GetObjects(ExchangeConnection connection, string cmdltName, Dictionary<string, object> parameters)
        {
            using (PowerShell powershell = PowerShell.Create())
            {
                powershell.Runspace = connection.Runspace;

                powershell.AddCommand(cmdltName);

                if (parameters == null)
                    parameters = new Dictionary<string, object>();

                foreach (var par in parameters)
                    powershell.AddParameter(par.Key, par.Value);

                var results = powershell.Invoke();

                foreach (PSObject result in results)
                {
                    // Each result is converted with the same "ObjectID" and "ExchangeServer"
                    // arguments that GetDefaultDomainControlers2007 uses.
                    yield return ConverHelprer.ConverPSObjectToExchangeObject(result, "ObjectID", "ExchangeServer");
                }
            }
        }
    }
}
