using System;


namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    internal interface IAdsiSearcher : IDisposable
    {
        IAdsiSearchResults FindAll();
    }
}
