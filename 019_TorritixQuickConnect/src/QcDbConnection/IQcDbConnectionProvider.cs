namespace Torritix.QuickConnect.QcDbConnection
{
	/// <summary>
	/// Supports the database connection factory implementation
	/// </summary>
	public interface IQcDbConnectionProvider
	{
		/// <summary>
		/// Creates a new database connection object
		/// </summary>
		/// <returns>
		///   The new <see cref="IQcDbConnection"/>
		/// </returns>
		IQcDbConnection CreateDbConnection();
	}
}
