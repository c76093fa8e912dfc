namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;

  using Torritix.QuickConnect.AdsiHelpers;
  using Torritix.QuickConnect.Common;

  /// <summary>
  /// Holds environment variables / informations on the machine the service is executing on.
  /// </summary>
  internal class CaptureAgentEnvironment
  {
    /// <summary>
    /// The binding targets the local directory over LDAP on port 513, with null credentials.
    /// </summary>
    private BindingInfo bindingInfo;
    private string domainDn;
    private string site;

    public CaptureAgentEnvironment()
    {
      this.bindingInfo = new BindingInfo("localhost", null, null, 513);
      this.bindingInfo.ProviderPrefix = "LDAP:";
    }

    /// <summary>
    /// Gets the ADSI binding info for the machines LDAP directory.
    /// </summary>
    public BindingInfo BindingInfo
    {
      get
      {
        return this.bindingInfo;
      }
    }

    /// <summary>
    /// Returns the domainDn of the directory domain the machine is part of.
    /// </summary>
    public string DomainDn
    {
      get
      {
        // Resolved lazily on first access and then cached. A null result is not cached, so the
        // lookup is tried again on the next access.
        if (this.domainDn == null)
        {
          this.domainDn = Utils.GetDomainDn(this.bindingInfo);
        }

        return this.domainDn;
      }
    }

    /// <summary>
    /// Gets the site name the machine the capture agent is running on belongs to.
    /// </summary>
    public String Site
    {
      get
      {
        // Cached the same way as DomainDn; a null site triggers a fresh lookup every time.
        if (null == this.site)
        {
          this.site = EnvironmentInformation.GetSite();
        }

        return this.site;
      }
    }
  }
}
