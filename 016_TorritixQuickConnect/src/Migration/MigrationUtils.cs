/*
 * Converts older serialized project objects into current types. Connections, workflows and
 * password sync rules are each rebuilt by deserializing the old object's XmlRepresentation into
 * the new type. Script text that lived in separate properties is then wrapped, through
 * CreatePowerShellExtensionCommand, into extension handlers or extension commands. FixConnection50
 * also decrypts the connection parameters, rewrites them through a converter chosen by connector
 * and fills in default unique-ID attributes. FixConnection53 only deserializes and decrypts.
 */
using System;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    internal static class MigrationUtils
    {
        /// <summary>
        /// Deserializes the old connection's XML, then rebuilds its parameters and unique-ID
        /// defaults and turns a non-empty PostSyncScript into a password-sync handler. Pass
        /// toDecrypt as false to keep the parameters exactly as deserialized.
        /// </summary>
        public static Connection FixConnection50(Connection52 conn52, bool toDecrypt = true)
        {
            var conn = XmlTools.CreateFromXmlString<Connection>(conn52.XmlRepresentation);
            if (toDecrypt)
            {
                // Any exception from decryption is caught and dropped, so migration continues with
                // whatever values the parameter collection holds after the failed call.
                try
                {
                    Encryption.SharedEncryption.DecryptConnectionParameters(conn.ConnectionParameters);
                }
                catch (Exception)
                {
                }
            }

            // The parameters are cloned before Clear so the converters below can read srcParams
            // while they write into the emptied collection. Clearing first would leave them
            // nothing to read.
            var srcParams = conn.ConnectionParameters.Clone();
            conn.ConnectionParameters.Clear();
            MigrateConnectionParametersAndUniqueId(conn, srcParams);


            // Add scripts from passwordSyncOptions if any
            var passwordSyncOptions = conn52.PasswordSyncOptions;
            // A handler is added only for a non-empty script, and its enabled state copies
            // RunPostSyncScript. A script that was switched off therefore migrates as a disabled
            // handler instead of being dropped.
            if (!string.IsNullOrEmpty(passwordSyncOptions.PostSyncScript))
            {
                conn.ExtensionHandlers.Add(CreateConnectionPasswordSyncScriptHandler(passwordSyncOptions.RunPostSyncScript, passwordSyncOptions.PostSyncScript));
            }

            return conn;
        }

        public static Connection FixConnection53(Connection conn53, bool toDecrypt = true)
        {
            // Performs no parameter conversion, unique-ID defaulting or script migration. The
            // result is the deserialized connection, decrypted when toDecrypt is true, with
            // decryption errors ignored in the same way.
            var conn = XmlTools.CreateFromXmlString<Connection>(conn53.XmlRepresentation);
            if (toDecrypt)
            {
                try
                {
                    Encryption.SharedEncryption.DecryptConnectionParameters(conn.ConnectionParameters);
                }
                catch (Exception)
                {
                }
            }
            return conn;
        }

        /// <summary>
        /// Runs two independent if/else chains on ConnectorId, compared case-sensitively. The first
        /// chain fills conn.ConnectionParameters: three connectors use their own converters, and
        /// any other connector gets a copy of each name, value and MustBeEncrypted flag, but only
        /// when srcParams is a ConnectionParameterCollection; otherwise the collection stays empty.
        /// The second chain adds defaults, so NovellConnector and SunOneConnector pass through both
        /// chains.
        /// </summary>
        private static void MigrateConnectionParametersAndUniqueId(Connection conn, IConnectionParameterCollection srcParams)
        {
            if (conn.ConnectorId == "GenericLDAPConnector")
            {
                new GenericLDAPParametersConverter()
                    .Convert(srcParams, conn.ConnectionParameters);
            }

            else if (conn.ConnectorId == "NovellConnector")
            {
                new NovellParametersConverter()
                    .Convert(srcParams, conn.ConnectionParameters);
            }

            else if (conn.ConnectorId == "SunOneConnector")
            {
                new SunOneParametersConverter()
                    .Convert(srcParams, conn.ConnectionParameters);
            }
            else if (srcParams is ConnectionParameterCollection)
            {
                foreach (ConnectionParameter param in srcParams)
                {
                    conn.ConnectionParameters.Add(param.Name, param.Value, param.MustBeEncrypted);
                }
            }

            // Defaults are added only when UniqueIdAttributes is empty. For example, an
            // AdConnector connection with no unique IDs gets objectGuid, while one that already
            // lists any attribute keeps its list unchanged. Connector ids not named here get no
            // default.
            if (conn.ConnectorId == "PSConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("ObjectID");
                }
            }
            else if (conn.ConnectorId == "ArsConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("objectGuid");
                }
            }
            else if (conn.ConnectorId == "AdConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("objectGuid");
                }
            }
            else if (conn.ConnectorId == "AdamConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("objectGuid");
                }
            }
            else if (conn.ConnectorId == "ACF2Connector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("dn");
                }
            }
            else if (conn.ConnectorId == "RacfLdapConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("dn");
                }
            }
            else if (conn.ConnectorId == "TopSecretConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("uid");
                }
            }
            else if (conn.ConnectorId == "LyncConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    // LyncConnector is the only connector given two attributes, added in this
                    // order.
                    conn.UniqueIdAttributes.Add("Identity");
                    conn.UniqueIdAttributes.Add("ObjectClass");
                }
            }
            else if (conn.ConnectorId == "LotusDominoConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("NoteID");
                }
            }
            else if (conn.ConnectorId == "NovellConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("guid");
                }
            }
            else if (conn.ConnectorId == "OraAccountsConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("Id");
                }
            }
            else if (conn.ConnectorId == "SunOneConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("nsUniqueId");
                }
            }
            else if (conn.ConnectorId == "GoogleAppsConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("Id");
                }
            }
            else if (conn.ConnectorId == "Office365Connector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("ObjectID");
                }
            }
            else if (conn.ConnectorId == "PostiniConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("user_id");
                }
            }
            else if (conn.ConnectorId == "SalesforceConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("Id");
                }
            }
            else if (conn.ConnectorId == "SapConnector")
            {
                if (conn.UniqueIdAttributes.Count == 0)
                {
                    conn.UniqueIdAttributes.Add("Id");
                }
            }
        }

        public static Workflow FixWorkflow52(Workflow52 workflow52)
        {
            var workflow = XmlTools.CreateFromXmlString<Workflow>(workflow52.XmlRepresentation);
            // This is an inner join on step Id, so a step present on only one side is skipped, and
            // a duplicated Id yields one pair for each match.
            foreach (var ws in from s in workflow52.Steps
                               join sNew in workflow.Steps on s.Id equals sNew.Id
                               select new
                               {
                                   oldStep = s,
                                   newStep = sNew
                               })
            {
                // For each pair, a pre-sync handler is added before a post-sync handler. Each is
                // added only for non-empty script text and is enabled according to the old step's
                // Run flag.
                if (!string.IsNullOrEmpty(ws.oldStep.PreExecuteScript))
                {
                    ws.newStep.ExtensionHandlers.Add(CreateWorkflowScriptHandler("Run pre-sync script", ws.oldStep.RunPreExecuteScript, ws.oldStep.PreExecuteScript, HandlingMethodsSeq.Pre));
                }
                if (!string.IsNullOrEmpty(ws.oldStep.PostExecuteScript))
                {
                    ws.newStep.ExtensionHandlers.Add(CreateWorkflowScriptHandler("Run post-sync script", ws.oldStep.RunPostExecuteScript, ws.oldStep.PostExecuteScript, HandlingMethodsSeq.Post));
                }
            }
            return workflow;
        }


        /// <summary>
        /// A non-empty ScriptText becomes the password transformation extension and switches it on.
        /// A null or empty ScriptText leaves both properties as deserialized.
        /// </summary>
        public static PasswordSynchronizationRule FixPasswordSyncRule52(PasswordSynchronizationRule52 rule52)
        {
            var rule = XmlTools.CreateFromXmlString<PasswordSynchronizationRule>(rule52.XmlRepresentation);

            if (!string.IsNullOrEmpty(rule52.ScriptText))
            {
                rule.PasswordTransformationExtension = CreatePowerShellExtensionCommand(rule52.ScriptText);
                rule.RunPasswordTransformationExtension = true;
            }

            return rule;
        }

        /// <summary>
        /// Every script migrated here is wrapped by this method, so changing the Id or the
        /// ScriptText parameter name affects connections, workflow steps and password sync rules
        /// alike.
        /// </summary>
        public static ExtensionCommand CreatePowerShellExtensionCommand(string scriptBody)
        {
            var extCommand = new ExtensionCommand
            {
                Id = "PowerShell script",
            };
            extCommand.Parameters.Add(new ExtensionParameter("ScriptText", scriptBody, false));
            return extCommand;
        }

        /// <summary>
        /// Builds a post-sequence password-sync handler for a connection. Its name matches the
        /// post-sync handler name used for workflow steps.
        /// </summary>
        private static ConnectionExtensionHandler CreateConnectionPasswordSyncScriptHandler(bool runPostSyncScript, string scriptBody)
        {
            return new ConnectionExtensionHandler
            {
                HandlingMethod = HandlingMethods.PasswordSync,
                HandlingMethodSeq = HandlingMethodsSeq.Post,
                IsEnabled = runPostSyncScript,
                Name = "Run post-sync script",
                ExtensionCommand = CreatePowerShellExtensionCommand(scriptBody)
            };
        }

        /// <summary>
        /// Takes its run point from whenExecute and, unlike the connection handler, sets no
        /// HandlingMethod.
        /// </summary>
        private static WorkflowStepExtensionHandler CreateWorkflowScriptHandler(string handlerName, bool enable, string scriptBody, HandlingMethodsSeq whenExecute)
        {
            return new WorkflowStepExtensionHandler
            {
                HandlingMethodSeq = whenExecute,
                IsEnabled = enable,
                Name = handlerName,
                ExtensionCommand = CreatePowerShellExtensionCommand(scriptBody)
            };
        }
    }
}
