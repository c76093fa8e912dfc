/*
 * Extends the common operation blank with the reference attribute names loaded for source and
 * target.
 */
namespace JalneBex.ExecutionStorage
{
    using ConnectorModel;

    public interface ITestModeOperationBlank : JalneBex.Common.Operations.IOperationBlank
    {
        QcAttributeNameCollection SourceLoadedRefAttrs { get; }
        QcAttributeNameCollection TargetLoadedRefAttrs { get; }
    }
}
