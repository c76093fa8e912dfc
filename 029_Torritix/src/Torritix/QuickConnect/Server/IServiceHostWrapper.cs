using System;
using System.ServiceModel;

namespace Torritix.QuickConnect.Server
{
    public interface IServiceHostWrapper
    {
        string Name { get; }

        bool Open();

        void Close();

        Exception Error { get; }

        bool IsInErrorState { get; }

        bool IsInOpenedState { get; }

        ServiceHost ServiceHost { get; }
    }
}
