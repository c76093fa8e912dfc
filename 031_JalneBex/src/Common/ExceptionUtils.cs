/*
 * Wraps calls so failures become a boolean result, a logged warning, or a converted exception.
 */
using System;
using NLog;

namespace JalneBex.Common
{
    public static class ExceptionUtils
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static bool TryDispose(this IDisposable disposable)
        {
            // Returns false instead of throwing when Dispose fails; the failure is logged as a
            // warning.
            return TryExecute(disposable.Dispose, ex => log.WarnException("Can't Dispose() object", ex));
        }

        public static bool TryExecute(Action action, Action<Exception> failAction)
        {
            bool succeeded = true;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // A throwing failAction is swallowed too, so TryExecute itself never throws.
                if (failAction != null)
                {
                    try
                    {
                        failAction(ex);
                    }
                    catch
                    {
                    }
                }
                succeeded = false;
            }
            return succeeded;
        }

        public static T Execute<T, NewExceptionT>(Func<T> func, Converter<Exception, NewExceptionT> exceptionConverter)
            where NewExceptionT : Exception
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                // The converter decides whether the original exception survives, for example as an
                // inner exception.
                throw exceptionConverter(ex);
            }
        }
    }
}
