namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    /// <summary>
    /// The connector a connector page works with: it connects with the page's parameters and
    /// reads the connected system's schema. The administration console hands its connector in.
    /// </summary>
    public interface IConnectorProxy : IConnect, ISchema
    {
    }
}
