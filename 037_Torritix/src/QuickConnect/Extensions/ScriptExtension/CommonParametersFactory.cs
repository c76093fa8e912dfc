/*
 * Builds the case-insensitive map of script variables for one ScriptExtension call from its
 * well-known variables. The raw variables object is always included. Source and target entries are
 * wrapped in SystemEntryAdapter, and connections are passed through unchanged. When operation
 * variables exist, exactly one request adapter is added. ScriptExtension.ProcessRecord adds custom
 * parameters first and then copies only those keys from this map that are not already present.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Extensions.ScriptExtension
{
    /// <summary>
    /// This class builds the common variables passed to the PowerShell script.
    /// </summary>
    internal static class CommonParametersFactory
    {
        // Constants list
        private const string commonParameters = "commonParameters";
        private const string srcObj = "srcObj";
        private const string dstObj = "dstObj";
        private const string request = "request";
        private const string srcPwd = "srcPwd";
        private const string srcConn = "srcConnection";
        private const string dstConn = "dstConnection";
        private const string deprovisionAction = "deprovisionAction";
        private const string log = "log";

        public static Dictionary<string, object> CreateCommonParameters(ScriptExtension extension)
        {
            // Keys compare with OrdinalIgnoreCase, so a custom parameter named SRCOBJ shadows
            // srcObj in ProcessRecord.
            Dictionary<string, object> result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            IQcWellKnownVars pars = extension.GetWellKnownVars();

            result.Add(commonParameters, pars);

            if (pars.CommonVars != null)
            {
                // Each key is added at most once here, so Add never meets a duplicate. A null
                // source or target simply leaves that variable undefined for the script.
                ExecuteIfNotNull(pars.CommonVars.SourceObject,
                    v => { result.Add(srcObj, new SystemEntryAdapter(v)); } );
                ExecuteIfNotNull(pars.CommonVars.TargetObject,
                    v => { result.Add(dstObj, new SystemEntryAdapter(v)); } );
                ExecuteIfNotNull(pars.CommonVars.SourceConnection,
                    v => { result.Add(srcConn, v); } );
                ExecuteIfNotNull(pars.CommonVars.TargetConnection,
                    v => { result.Add(dstConn, v); } );
            }

            if (pars.OperationVars != null)
            {
                // The priority is create, then deprovision, then update: a create request wins
                // even if a deprovision action is also set. The update branch runs when neither is
                // set, and the adapters tolerate null modify, move or rename requests.
                if(pars.OperationVars.CreateRequest != null)
                {
                    result.Add(request, new ProvisionRequestAdapter(pars.OperationVars.CreateRequest));
                }
                else if(pars.OperationVars.DeprovisionAction != null)
                {
                    result.Add(request, new DeprovisionRequestAdapter(pars.OperationVars.ModifyAttributesRequest,
                                                                      pars.OperationVars.MoveRequest,
                                                                      pars.OperationVars.RenameRequest,
                                                                      pars.OperationVars.DeprovisionAction.Value));
                }
                else 
                {   // it is an Update
                    result.Add(request, new UpdateRequestAdapter(pars.OperationVars.ModifyAttributesRequest,
                                                                 pars.OperationVars.MoveRequest,
                                                                 pars.OperationVars.RenameRequest));
                }
            }

            if (pars.PasswordServiceVars != null)
            {
                // Indexer assignment is used instead of Add, so a key already present would be
                // overwritten rather than throw.
                ExecuteIfNotNull(pars.PasswordServiceVars.SourcePassword,
                    v => { result[srcPwd] = v; });
            }

            // Add logging
            result[log] = extension.Log;
            return result;
        }

        /// <summary>
        /// The action is skipped only for null; for a value type T the check always passes.
        /// </summary>
        private static void ExecuteIfNotNull<T>(T value, Action<T> action)
        {
            if (value != null)
            {
                action.Invoke(value);
            }
        }
    }
}
