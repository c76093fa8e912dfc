namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;
  using System.Collections.Generic;
  using System.DirectoryServices;
  using System.Linq;
  using System.Text.RegularExpressions;

  using Torritix.QuickConnect.AdsiHelpers;
  using Torritix.QuickConnect.ServiceModel;
  using Torritix.QuickConnect.ServiceModel.Internal;
  using Torritix.QuickConnect.UnifiedConnectorModel;

  /// <summary>
  /// Defines the <see cref="IConnectionPointHelper"/> contract. This must be consistent with the definition in AgentPwdMgr's
  /// <b>ConnectionPointHelper</b> unmanaged class.
  /// </summary>
  internal class ConnectionPointHelper : IConnectionPointHelper
  {
    /// <summary>
    /// The ADSI path to the location where connection points are stored.
    /// </summary>
    public const string ConnectionPointContainerRdn = "CN=QuickConnect,CN=Torritix Software,CN=System";

    /// <summary>
    /// The protocol identifier for connection points. This must be consistent with the definition in AgentPwdMgr's
    /// <b>ConnectionPointHelper</b> unmanaged class.
    /// </summary>
    public static Guid ProtocolGuid = new Guid("{40B574A6-D275-4436-B9DA-8317DDAFA18F}");

    /// <summary>
    /// Identifies the PasswordSync capability. This needs to be published by PasswordSync agents to enable processing
    /// of hash-sync requests by them.
    /// </summary>
    public const string PasswordSyncSupportedAction = "PasswordSync";

    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Parses the connection point "key words" and populates an <see cref="IConnectionPointDescription"/> instance.
    /// </summary>
    /// <param name="keywords"></param>
    /// <returns></returns>
    private IConnectionPointDescription CreateConnectionPointFromKeywords(string[] keywords)
    {
      // Keywords are grouped by name before any field is set, so a name that repeats yields
      // several values; every single-valued field below keeps only the first.
      var keywordValues = this.ReadKeywordValues(keywords);

      var cp = new ConnectionPointDescription();

      // ProtocolVersion is always the fixed protocol GUID, never read from the keywords, because
      // the directory search only returns objects already tagged with it.
      cp.ProtocolVersion = ProtocolGuid;
      if (keywordValues.ContainsKey("VERSION.CompanyName"))
      {
        cp.CompanyName = keywordValues["VERSION.CompanyName"].FirstOrDefault();
      }

      if (keywordValues.ContainsKey("VERSION.ProductName"))
      {
        cp.ProductName = keywordValues["VERSION.ProductName"].FirstOrDefault();
      }

      if (keywordValues.ContainsKey("VERSION.ProductVersion"))
      {
        cp.ProductVersion = keywordValues["VERSION.ProductVersion"].FirstOrDefault();
      }

      if (keywordValues.ContainsKey("CONFIGURATION.CONNECTION_ID"))
      {
        // new Guid throws FormatException on a malformed value, which aborts the whole domain
        // search rather than skipping this one entry.
        cp.ConnectionId = new Guid(keywordValues["CONFIGURATION.CONNECTION_ID"].FirstOrDefault());
      }

      if (keywordValues.ContainsKey("CONFIGURATION.SERVICE_DNS_Name"))
      {
        cp.QuickConnectServiceDNSName = keywordValues["CONFIGURATION.SERVICE_DNS_Name"].FirstOrDefault();
      }

      if (keywordValues.ContainsKey("CONFIGURATION.SERVICE_URL"))
      {
        cp.ServiceURL = keywordValues["CONFIGURATION.SERVICE_URL"].FirstOrDefault();
      }

      if (keywordValues.ContainsKey("LastUpdated"))
      {
        // The timestamp is parsed as invariant culture and treated as UTC, so "2020-01-01 10:00"
        // becomes 10:00 UTC whatever the server's time zone; an unparsable value throws.
        cp.LastUpdated = DateTime.Parse(keywordValues["LastUpdated"].FirstOrDefault(),
                                        System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                        System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
      }

      if (keywordValues.ContainsKey("CONFIGURATION.REPLICATION.GROUP_ID"))
      {
        cp.ReplicationGroupId = new Guid(keywordValues["CONFIGURATION.REPLICATION.GROUP_ID"].FirstOrDefault());
      }

      if (keywordValues.ContainsKey("CONFIGURATION.SERVICE_ID"))
      {
        cp.ServiceId = new Guid(keywordValues["CONFIGURATION.SERVICE_ID"].FirstOrDefault());
      }

      if (keywordValues.ContainsKey("SITE"))
      {
        cp.Site = keywordValues["SITE"].FirstOrDefault();
      }

      if (keywordValues.ContainsKey("CONFIGURATION.SUPPORTED_ACTION"))
      {
        // Supported actions are the only multi-valued field; every repeated keyword is kept, in
        // the order the directory returned them.
        cp.SupportedActions = keywordValues["CONFIGURATION.SUPPORTED_ACTION"].ToList();
      }

      return cp;
    }

    /// <summary>
    /// Parses the connection points "key word" strings.
    /// </summary>
    /// <param name="keywords"></param>
    /// <returns></returns>
    private Dictionary<string, List<string>> ReadKeywordValues(string[] keywords)
    {
      // Keyword names match case-insensitively, so "site:x" and "SITE:x" land in the same list.
      var keywordValues = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
      var regex = this.keyWordRegex;

      List<string> metadataValues;

      foreach (var keyword in keywords)
      {
        if (!String.IsNullOrEmpty(keyword))
        {
          var keywordMatch = regex.Match(keyword);
          if (keywordMatch.Success)
          {
            var name = keywordMatch.Groups["name"].Value;
            if (!keywordValues.TryGetValue(name, out metadataValues))
            {
              metadataValues = new List<string>();
              keywordValues.Add(name, metadataValues);
            }

            metadataValues.Add(keywordMatch.Groups["value"].Value);
          }
        }
      }

      return keywordValues;
    }

    public List<IConnectionPointDescription> FindConnectionPointsInDomain(BindingInfo bindingInfo, string domainDn)
    {
      log.Debug("{");
      try
      {
        var connectionPoints = new List<IConnectionPointDescription>();

        // The container sits under the System container of the given domain, for example
        // "CN=QuickConnect,CN=Torritix Software,CN=System,DC=corp,DC=local".
        var containerDn = AdParser.BuildDnS(ConnectionPointContainerRdn, domainDn);

        // does the QuickConnect container exist in this domain?
        if (AdsiUtility.DirectoryEntryExists(bindingInfo, containerDn))
        {
          // bind to the directory entry
          using (var qcContainer = AdsiUtility.CreateDirectoryEntry(bindingInfo, containerDn))
          {
            // find all objects carrying the protocol keyword
            // plus the "PasswordSync" supported action
            using (var searcher = AdsiUtility.CreateDirectorySearcher(qcContainer,
                                                                      String.Format("(&(keywords={0})(keywords={1}:{2}))",
                                                                                    ProtocolGuid.ToString("B"),
                                                                                    "CONFIGURATION.SUPPORTED_ACTION",
                                                                                    PasswordSyncSupportedAction),
                                                                      new[] { "keywords" },
                                                                      SearchScope.OneLevel))
            {
              using (var searchResults = searcher.FindAll())
              foreach (SearchResult searchResult in searchResults)
              {
                var keywords = AdsiUtility.GetValueForSearchResultProperty(searchResult, "keywords") as object[];
                // A result whose keywords come back as null, or as anything other than an object
                // array, fails here with a null reference.
                var cp = this.CreateConnectionPointFromKeywords(keywords.Cast<string>().ToArray());
                connectionPoints.Add(cp);
              }
            }
          }
        }

        // Returns every matching connection point, with no filtering by staleness or site.
        return connectionPoints;
      }
      finally
      {
        log.Debug("}");
      }
    }

    /// <summary>
    /// The regex used to parse a connection point keyword string.
    /// </summary>
    private Regex keyWordRegex = new Regex(@"(?'name'[^:]+):(?'value'.+)$");
  }
}
