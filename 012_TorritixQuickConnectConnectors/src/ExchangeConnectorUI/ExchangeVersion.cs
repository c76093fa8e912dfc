/*
 * Lists Exchange releases with values rising by release; None is zero, LatestExchangeVersion
 * highest.
 */
namespace Torritix.QuickConnect.Connectors.ExchangeConnectorUI
{
    public enum ExchangeVersion
    {
        None = 0,
        Exchange_2007 = 8,
        Exchange_2010 = 14,
        Exchange_2013 = 15,
        LatestExchangeVersion = 99999
    }
}
