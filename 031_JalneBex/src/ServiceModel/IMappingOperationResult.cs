using JalneBex.Common.Operations;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// The result of a mapping operation as sync history returns it.
    /// </summary>
    public interface IMappingOperationResult : IOperationResult<IMappingOperation>
    {
    }
}
