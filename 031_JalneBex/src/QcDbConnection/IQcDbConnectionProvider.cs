/*
 * Hands out IQcDbConnection instances, which are IDisposable, so callers dispose them.
 */
namespace JalneBex.QcDbConnection
{
	public interface IQcDbConnectionProvider
	{
		IQcDbConnection CreateDbConnection();
	}
}
