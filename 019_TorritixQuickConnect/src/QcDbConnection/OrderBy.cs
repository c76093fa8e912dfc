namespace Torritix.QuickConnect.QcDbConnection
{
	/// <summary>
	/// Represents the order by types
	/// </summary>
	public enum OrderBy
	{
		/// <summary>
		/// Orders the results in ASC
		/// </summary>
		Asc,

		/// <summary>
		/// Orders the results in DESC
		/// </summary>
		Desc,
	}
}
