/*
 * Base for collector work units. Each subclass does its work in Execute.
 */
namespace Torritix.QuickConnect.Server.StorageCollector
{
    internal abstract class CollectorItem
    {
        public abstract void Execute();
    }
}
