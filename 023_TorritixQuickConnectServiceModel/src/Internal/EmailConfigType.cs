namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Transport used to send notification mail; the order of members fixes their underlying
    /// numeric values.
    /// </summary>
    public enum EmailConfigType
    {
        /// <summary>
        /// Mail sending transferred over an SMTP protocol.
        /// </summary>
        Smtp,

        /// <summary>
        /// Mail sending transferred over an EWS (exchange) protocol.
        /// </summary>
        Exchange
    }
}
