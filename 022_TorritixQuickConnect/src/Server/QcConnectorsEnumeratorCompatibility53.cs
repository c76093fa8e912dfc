/*
 * WCF service that lists the local connectors, with each connector converted by ConvertTo53 into
 * the form its compatibility contract expects.
 */
using NLog;
using JalneBex.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// One shared instance serves calls concurrently. This is safe here because the only state is
    /// the static logger.
    /// </summary>
    [System.ServiceModel.ServiceBehaviorAttribute(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple)]
    public class QcConnectorsEnumeratorCompatibility53 : IQcConnectorsEnumeratorService
    {
        static Logger log = LogManager.GetCurrentClassLogger();
        public List<ConnectorInfo> EnumerateConnectors()
        {
            log.Debug("{");
            log.Debug("EnumerateConnectors()");

            try
            {
                // ToList runs the conversion inside the try, so its errors still pass the closing
                // log line.
                return Providers.LocalConnectorProvider.GetConnectorInfos().Select(
                    con => QC53Compatibility.QC53DataTransformation.ConvertTo53(con)).ToList();
            }
            finally
            {
                log.Debug("}");
            }

        }
    }
}
