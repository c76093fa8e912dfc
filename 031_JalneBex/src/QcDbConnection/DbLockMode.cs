/*
 * Lists database lock modes: shared, exclusive, update and two intent modes.
 */
namespace JalneBex.QcDbConnection
{
    public enum DbLockMode
    {
        Shared,
        Exclusive,
        Update,
        IntentExclusive,
        IntentShared
    }
}
