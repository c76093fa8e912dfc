/*
 * Shares one zero-length array per element type, avoiding repeated empty allocations.
 */
namespace JalneBex.Common
{
    public static class EmptyArray<T>
    {
        public static readonly T[] Instance = new T[0];
    }
}
