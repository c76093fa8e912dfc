/*
 * Enumerations for query containers, each starting with Undefined, which is 0 and so the default
 * value.
 */
namespace JalneBex.ConnectorModel.QueryContainers
{
    public enum AbsentValuesSource
    {
        Undefined,
        Null,
        Default,
        Old,
    }

    public enum QueryType
    {
        Undefined,
        Select,
        Insert,
        Update,
        Delete,
        PasswordSync,
    }
}
