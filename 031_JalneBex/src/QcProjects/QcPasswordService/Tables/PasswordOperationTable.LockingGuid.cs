using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.QcProjects.QcPasswordService.Tables
{
    /// <summary>
    /// Describes the ps_Operation table; the rest of the class (constructor and the other columns)
    /// is in PasswordOperationTable.cs.
    /// </summary>
    internal partial class PasswordOperationTable
    {
        /// <summary>
        /// Nullable, unlike serviceId and the other identifiers, so a row can exist with no locking
        /// value set.
        /// </summary>
        public static TableColumn LockingGuidColumn = new TableColumn("lockingGuid", "uniqueidentifier", SqlDbType.UniqueIdentifier);
    }
}
