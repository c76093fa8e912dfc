/*
 * Starts, stops or cancels a running unit of scheduled work.
 */
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Scheduling
{
    public interface IRunner
    {
        void Run();

        void Stop();

        void Cancel();
    }
}
