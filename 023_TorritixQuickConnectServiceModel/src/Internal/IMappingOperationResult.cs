namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// A mapping operation as the sync history recorded it: when, by which service, and whether
	/// it failed.
	/// </summary>
	public interface IMappingOperationResult : IOperationResult<IMappingOperation>
	{
	}
}
