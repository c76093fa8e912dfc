namespace Torritix.QuickConnect.Connectors.AdConnector.PasswordHashManager
{
    using System;
    using System.Linq;
    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Completes imported users with the password hash that the capture agent stores on them
    /// (PwdHashAttribute) when the password hash manager is enabled and the import asks for it.
    /// Kept per server: the hash is read through the binding the entry came from.
    /// </summary>
    internal class CaptureAgentImportCustomization : IDisposable
    {
        private readonly ConnectorConfig configuration;
        private readonly QcAttributeNameCollection attributesToLoad;

        public CaptureAgentImportCustomization(BindingInfo bindingInfo, ConnectorConfig configuration, QcAttributeNameCollection attributesToLoad)
        {
            BindingInfo = bindingInfo;
            this.configuration = configuration;
            this.attributesToLoad = attributesToLoad;
        }

        public BindingInfo BindingInfo { get; private set; }

        public SystemEntry Apply(SystemEntry entry)
        {
            var hashConfig = configuration.PasswordHashManagerConfig;
            if (entry == null || !hashConfig.Enable || attributesToLoad == null
                || !attributesToLoad.Any(n => string.Equals(n, hashConfig.PwdHashAttribute, StringComparison.OrdinalIgnoreCase))
                || entry.Attributes.Contains(hashConfig.PwdHashAttribute))
            {
                return entry;
            }
            var values = AdUtils.ReadAttributeValues<object>(BindingInfo, entry.Path, hashConfig.PwdHashAttribute)?.Select(v => Convert.ToString(v)).ToList();
            if (values != null && values.Count > 0)
            {
                entry.Attributes.Add(new QcAttribute(hashConfig.PwdHashAttribute, values));
            }
            return entry;
        }

        public void Dispose()
        {
        }
    }
}
