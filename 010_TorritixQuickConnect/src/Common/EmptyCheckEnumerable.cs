/*
 * Wraps a sequence so callers can ask whether it is empty without losing the element that the
 * check reads. IsEmpty starts an enumerator and calls MoveNext once. If an element exists, that
 * started enumerator is cached in a wrapper that swallows the next MoveNext, and the following
 * GetEnumerator hands it out, so enumeration still begins at the first element. An empty result is
 * cached as a shared empty enumerator. Dispose releases a cached enumerator that was never handed
 * out.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Common
{
    public class EmptyCheckEnumerable<T> : IEnumerable<T>, IDisposable
    {
        private readonly IEnumerable<T> src;
        /// <summary>
        /// Holds either the peeked enumerator or the empty marker between an IsEmpty call and the
        /// next GetEnumerator; null means no peek is pending.
        /// </summary>
        private IEnumerator<T> cashedEnumerator;

        public EmptyCheckEnumerable(IEnumerable<T> src)
        {
            this.src = src;
        }

        #region IEnumerable<T> implementation

        public IEnumerator<T> GetEnumerator()
        {
            // The cached enumerator is handed out once and then cleared, so a later GetEnumerator
            // or a later IsEmpty starts afresh from the source.
            if (cashedEnumerator != null)
            {
                var res = cashedEnumerator;
                cashedEnumerator = null;
                return res;
            }
            return src.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            if (cashedEnumerator != null)
            {
                cashedEnumerator.Dispose();
            }
        }

        #endregion

        public bool IsEmpty
        {
            get
            {
                // Repeated checks made before enumeration reuse the cached result and do not touch
                // the source again.
                if (cashedEnumerator != null)
                {
                    if (cashedEnumerator is EmptyEnumerator)
                    {
                        return true;
                    }
                    return false;
                }

                var enumerator = src.GetEnumerator();
                try
                {
                    var result = !enumerator.MoveNext();
                    if (!result)
                    {
                        //enumerator.MoveNext() already called
                        //should use OnceMovedEnumeratorWrapper to eat up one MoveNext() if GetEnumerator() called
                        cashedEnumerator = new OnceMovedEnumeratorWrapper(enumerator);
                    }
                    else
                    {
                        //enumerator is empty
                        //this will help us to indicate empty enumerable quikly
                        cashedEnumerator = EmptyEnumerator.Instance;
                    }
                    return result;
                }
                finally
                {
                    // The source enumerator is kept alive only when it was wrapped for later use;
                    // if MoveNext threw or the sequence was empty, it is disposed here.
                    if (cashedEnumerator == null || cashedEnumerator is EmptyEnumerator)
                    {
                        enumerator.Dispose();
                    }
                }
            }
        }

        private class EmptyEnumerator : IEnumerator<T>
        {
            private EmptyEnumerator()
            {
            }

            public static readonly EmptyEnumerator Instance = new EmptyEnumerator();

            #region IEnumerator[T] implementation

            public T Current
            {
                get { throw new NotImplementedException(); }
            }

            #endregion

            #region IDisposable implementation

            public void Dispose()
            {
            }

            #endregion

            #region IEnumerator implementation

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return false;
            }

            public void Reset()
            {
                throw new NotImplementedException();
            }

            #endregion
        }

        /// <summary>
        /// Replays the position reached by the peek: the first MoveNext reports true without
        /// advancing, because the source is already on its first element, and later calls go
        /// straight to the source.
        /// </summary>
        private class OnceMovedEnumeratorWrapper : IEnumerator<T>
        {
            private readonly IEnumerator<T> src;
            private bool firstMoveCalled;

            public OnceMovedEnumeratorWrapper(IEnumerator<T> src)
            {
                this.src = src;
            }

            #region IEnumerator[T] implementation

            public T Current
            {
                get
                {
                    return src.Current;
                }
            }

            #endregion

            #region IDisposable implementation

            public void Dispose()
            {
                src.Dispose();
            }

            #endregion

            #region IEnumerator implementation

            object IEnumerator.Current
            {
                get { return src.Current; }
            }

            public bool MoveNext()
            {
                if (!firstMoveCalled)
                {
                    firstMoveCalled = true;
                    return true;
                }
                return src.MoveNext();
            }

            public void Reset()
            {
                throw new NotImplementedException();
            }

            #endregion
        }
    }
}
