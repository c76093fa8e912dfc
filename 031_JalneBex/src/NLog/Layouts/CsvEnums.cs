/*
 * CSV layout choices for the column delimiter and for quoting all fields, none, or automatically.
 */
namespace NLog.Layouts
{
    public enum CsvColumnDelimiterMode
    {
        Auto,
        Comma,
        Semicolon,
        Tab,
        Pipe,
        Space,
        Custom,
    }

    public enum CsvQuotingMode
    {
        All,
        Nothing,
        Auto,
    }
}
