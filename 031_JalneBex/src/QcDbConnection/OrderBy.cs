/*
 * Sort direction for ordering queries; Asc is zero and so is the default value.
 */
namespace JalneBex.QcDbConnection
{
	public enum OrderBy
	{
		Asc = 0,
		Desc = 1
	}
}
