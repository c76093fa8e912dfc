/*
 * Fills the mapping data blanks of one connection through the mapping rules and saves them through
 * mappingOperations. FillMappingDataBlanks is a lazy iterator, so no blank is filled until
 * SaveFilledMappingDataBlanks enumerates it. That enumeration runs inside the using block, while
 * the extension processor is still undisposed.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using NLog;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
	internal class PrepareMappingDataForOneSideJob : ExecutionBaseImpl
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		private readonly IMappingOperations mappingOperations;
		private readonly ConnectionContext connectionContext;
		private readonly MappingRuleCollection mappingRules;

		public PrepareMappingDataForOneSideJob(IMappingOperations mappingOperations, ConnectionContext connectionContext,
			MappingRuleCollection mappingRules)
		{
			this.mappingOperations = mappingOperations;
			this.connectionContext = connectionContext;
			this.mappingRules = mappingRules;

		}

		public override void Execute()
		{
			// With an empty rule collection no processor is created, no blanks are fetched and
			// nothing is saved.
			if (this.mappingRules.Count > 0)
			{
				// We assume that all the mapping rules from the list mentioned just one directory
				// so we create only one of all extension processors
				using (QcExtensionCommandProcessor extensionCommandProcessor = new QcExtensionCommandProcessor())
				{
					MappingDataCalculator calculator = new MappingDataCalculator(mappingRules, connectionContext, extensionCommandProcessor);

					IEnumerable<IMappingDataBlank> blanks = mappingOperations.GetMappingDataBlanks(this.connectionContext.Connection.Id);
					IEnumerable<IMappingDataBlank> filledBlanks = FillMappingDataBlanks(blanks, calculator);

					// The filling happens during this call. Moving it outside the using block
					// would enumerate after the processor is disposed.
					mappingOperations.SaveFilledMappingDataBlanks(filledBlanks);
				}
			}
		}

		private IEnumerable<IMappingDataBlank> FillMappingDataBlanks(IEnumerable<IMappingDataBlank> blanks, MappingDataCalculator calculator)
		{
			// This check runs on the first MoveNext. If a stop was already requested, the blanks
			// are never wrapped or read.
			if (this.shouldStop)
			{
				yield break;
			}

			foreach (IMappingDataBlank blank in new InternalAsyncIterator<IMappingDataBlank>(blanks))
			{
				// A stop request during saving ends the sequence early. The save then receives
				// only the blanks filled so far.
				if (this.shouldStop)
				{
					break;
				}

				yield return calculator.FillMappingData(blank);
			}
		}
	}
}
