/*
 * Choices of garbage-collector value to report, and of stack trace format: raw, flat or detailed
 * flat.
 */
namespace NLog.LayoutRenderers
{
    public enum GarbageCollectorProperty
    {
        TotalMemory,
        TotalMemoryForceCollection,
        CollectionCount0,
        CollectionCount1,
        CollectionCount2,
        MaxGeneration,
    }

    public enum StackTraceFormat
    {
        Raw,
        Flat,
        DetailedFlat,
    }
}
