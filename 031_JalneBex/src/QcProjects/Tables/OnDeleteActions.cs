/*
 * Foreign key delete behaviours; CascadeDelete is zero and so is the default value.
 */
namespace JalneBex.QcProjects.Tables
{
	public enum OnDeleteActions
	{
		CascadeDelete = 0, SetNull = 1, SetDefault = 2, NoAction = 3
	}
}
