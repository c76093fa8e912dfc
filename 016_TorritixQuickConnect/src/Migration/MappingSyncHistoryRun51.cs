/*
 * Adds a read/write MappingRunConfiguration property, backed by a plain field, to the
 * MappingSyncHistoryRun it extends.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using System.Xml.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    public class MappingSyncHistoryRun51 : MappingSyncHistoryRun
    {
        private MappingRunConfigurationImpl mappingRunConfiguration;

        public MappingRunConfigurationImpl MappingRunConfiguration
        {
            get { return mappingRunConfiguration; }
            set { mappingRunConfiguration = value; }
        }
    }
}
