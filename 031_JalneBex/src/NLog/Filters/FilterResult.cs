/*
 * Results a log filter returns; Neutral is 0, the default.
 */
namespace NLog.Filters
{
    public enum FilterResult
    {
        Neutral,
        Log,
        Ignore,
        LogFinal,
        IgnoreFinal,
    }
}
