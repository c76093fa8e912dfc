/*
 * Bundles a password synchronization rule with its mapping sub-storage and the source and target
 * connector spaces, as plain settable properties with no logic of their own.
 */
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
    internal class MappingContext
    {
        public PasswordSynchronizationRule Rule { get; set; }

        public IMappingSubStorage MappingSubStorage { get; set; }

        public IConnectorSpace SourceConnectorSpace { get; set; }

        public IConnectorSpace TargetConnectorSpace { get; set; }
    }
}
