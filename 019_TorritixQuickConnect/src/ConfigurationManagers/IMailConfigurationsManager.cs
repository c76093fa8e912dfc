/*
 * Declares listing, saving and Guid-keyed deletion of email configurations; no single-item lookup
 * is offered.
 */
namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using Torritix.QuickConnect.ServiceModel.Internal;

    public interface IMailConfigurationsManager
    {
        EmailConfig[] EnumerateMailConfigs();

        void SaveMailConfig(EmailConfig config);

        void DeleteMailConfig(Guid id);
    }
}
