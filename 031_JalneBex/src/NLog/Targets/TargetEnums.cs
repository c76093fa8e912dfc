/*
 * Options for log targets: archive numbering and period, line endings, network overflow handling,
 * SMTP authentication and web-service protocol. Each enum starts at 0, so None, Sequence, Default,
 * Error and Soap11 are the default values.
 */
namespace NLog.Targets
{
    public enum ArchiveNumberingMode
    {
        Sequence,
        Rolling,
    }

    public enum FileArchivePeriod
    {
        None,
        Year,
        Month,
        Day,
        Hour,
        Minute,
    }

    public enum LineEndingMode
    {
        Default,
        CRLF,
        CR,
        LF,
        None,
    }

    public enum NetworkTargetOverflowAction
    {
        Error,
        Split,
        Discard,
    }

    public enum SmtpAuthenticationMode
    {
        None,
        Basic,
        Ntlm,
    }

    public enum WebServiceProtocol
    {
        Soap11,
        Soap12,
        HttpPost,
        HttpGet,
    }
}
