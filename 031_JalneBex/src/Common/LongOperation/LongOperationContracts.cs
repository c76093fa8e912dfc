/*
 * Two contracts that wrap a parameterless action, or an action with one typed argument, into a
 * LongOperation.
 */
namespace JalneBex.Common.LongOperation
{
    using System;

    public interface INoArgLongOperationSupport
    {
        LongOperation AsLongOperation(Action action);
    }

    public interface IOneArgLongOperationSupport<T>
    {
        LongOperation AsLongOperation(Action<T> action, T t);
    }
}
