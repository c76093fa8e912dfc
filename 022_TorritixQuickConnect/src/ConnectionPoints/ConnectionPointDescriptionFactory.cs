/*
 * Builds the description published for one connection. It takes product identity from global
 * settings and adds this host's fully qualified name, the current UTC time, the service and
 * replication group ids, the site, and the caller's update period and supported actions. The
 * service URL is the given endpoint URI rewritten to use the host's fully qualified name.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ConnectionPoints
{
  internal static class ConnectionPointDescriptionFactory
  {
    /// <summary>
    /// Stamped into every description as its protocol version; the presence cache enumerates
    /// connection points by this same value.
    /// </summary>
    public static Guid ProtocolGuid = new Guid("{40B574A6-D275-4436-B9DA-8317DDAFA18F}");

    public static IConnectionPointDescription CreateConnectionPointDescription(
      Guid connectionId, Uri serviceUri, int updatePeriod, IList<string> supportedActions)
    {
      string fqdn = EnvironmentInformation.GetFQDN();

      return new ConnectionPointDescription()
      {
        CompanyName = SolutionWideGlobals.ManufacturerName, 
        LastUpdated = DateTime.UtcNow, 
        ProductName = SolutionWideGlobals.InternalProductNameWithoutVersion,
        ProductVersion = SolutionWideGlobals.ProductVersionWithBuildAndRevisionNumber,
        ConnectionId = connectionId, 
        QuickConnectServiceDNSName = fqdn,
        ServiceURL = MakeServiceUrl(serviceUri, fqdn),
        ProtocolVersion = ProtocolGuid,
        ReplicationGroupId = ServiceEnvironment.Instance.ReplicationGroupId,
        ServiceId = ServiceEnvironment.Instance.ServiceId,
        Site = EnvironmentInformation.GetSite(),       
        UpdatePeriod = updatePeriod,
        SupportedActions = supportedActions
      };
    }

    /// <summary>
    /// Keeps the scheme, port and path of the endpoint URI and swaps only the host for the given
    /// DNS name; AbsoluteUri returns the escaped full form.
    /// </summary>
    private static string MakeServiceUrl(Uri uri, string dnsName)
    {
      UriBuilder builder = new UriBuilder(uri);
      builder.Host = dnsName;
      return builder.Uri.AbsoluteUri;
    }
  }
}
