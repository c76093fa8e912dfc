/*
 * Mapping operation between two connections whose mapping type is fixed at ManualMapping when it
 * is constructed.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class ManualMappingOperation : MappingOperationBase, IMappingOperation
	{
		public ManualMappingOperation(Guid asSourceConnectionId, Guid asTargetConnectionId)
			: base(asSourceConnectionId, asTargetConnectionId)
		{
			MappingType = QcMappingType.ManualMapping;
		}
	}
}
