/*
 * Names the two database types as string constants, MSSQL and Oracle.
 */
namespace Torritix.QuickConnect.Connectors.RalveLia
{
	public static class DbTypes
	{
		public const string MsSql = "MSSQL";
		public const string Oracle = "Oracle";
	}
}
