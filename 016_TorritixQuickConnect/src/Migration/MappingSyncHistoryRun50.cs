/*
 * Adds a MappingRunConfiguration property typed as MappingRunConfigurationImpl50, declared with
 * new, so access through a MappingSyncHistoryRun reference does not reach its field.
 */
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    public class MappingSyncHistoryRun50 : MappingSyncHistoryRun
    {
        private MappingRunConfigurationImpl50 mappingRunConfiguration;
        public new MappingRunConfigurationImpl50 MappingRunConfiguration
        {
            get { return mappingRunConfiguration; }
            set { mappingRunConfiguration = value; }
        }
    }
}
