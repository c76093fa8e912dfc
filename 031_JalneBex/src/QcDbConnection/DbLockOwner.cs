/*
 * Lists whether a session or a transaction holds a database lock.
 */
namespace JalneBex.QcDbConnection
{
    public enum DbLockOwner
    {
        Session,
        Transaction
    }
}
