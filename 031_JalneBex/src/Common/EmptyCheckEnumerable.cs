/*
 * Wraps a sequence so that callers can ask whether it is empty without losing the element that the
 * check pulls out. IsEmpty starts an enumeration and keeps the result in cashedEnumerator. For a
 * non-empty source that is a wrapper still positioned on the first element; for an empty one it is
 * a shared empty marker. The next GetEnumerator call takes over that cached enumerator, so the
 * check and the first pass share one enumeration of the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalneBex;


namespace JalneBex.Common
{
    public class EmptyCheckEnumerable<T> : IEnumerable<T>, IDisposable
    {
        readonly IEnumerable<T> src;

        /// <summary>
        /// Set by IsEmpty and cleared by the next GetEnumerator call. It is null when no
        /// enumeration is pending, which is also the state after construction.
        /// </summary>
        IEnumerator<T> cashedEnumerator;        

        public EmptyCheckEnumerable(IEnumerable<T> src)
        {
            this.src = src;
        }

        /// <summary>
        /// The cached enumerator is handed out once and then forgotten, so the element IsEmpty
        /// already read is still yielded. Every later call starts a fresh enumeration of the
        /// source.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            if (cashedEnumerator != null)
            {
                IEnumerator<T> result = cashedEnumerator;
                cashedEnumerator = null;
                return result;
            }
            return src.GetEnumerator();
        }
        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// This disposes only an enumerator that IsEmpty created and no caller took. An enumerator
        /// returned by GetEnumerator belongs to its caller.
        /// </summary>
        public void Dispose()
        {            
            if (cashedEnumerator != null)
            {
                cashedEnumerator.Dispose();
            }
        }

        #endregion
        /// <summary>
        /// Used to find whether the source sequence contains no elements
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // A pending cached enumerator answers repeated checks without enumerating the
                // source again.
                if (cashedEnumerator != null)
                {
                    if (cashedEnumerator is EmptyEnumerator)
                    {
                        return true;
                    }
                    return false;
                }
                IEnumerator<T> e = src.GetEnumerator();
                try
                {
                    bool result = !e.MoveNext();
                    if (!result)
                    {
                        // For a source {5, 7}, MoveNext has already moved onto 5, so the wrapper
                        // keeps that position for the first consumer.
                        cashedEnumerator = new OnceMovedEnumeratorWrapper(e);
                    }
                    else
                    {
                        cashedEnumerator = EmptyEnumerator.Instance;
                    }
                    return result;
                }
                finally
                {
                    // The source enumerator stays open only when it was wrapped. It is disposed
                    // when the source was empty or when MoveNext threw, which leaves the cache
                    // null.
                    if (cashedEnumerator == null || cashedEnumerator is EmptyEnumerator)
                    {
                        e.Dispose();
                    }
                }
            }
        }     

        class OnceMovedEnumeratorWrapper : IEnumerator<T>
        {
            readonly IEnumerator<T> src;

            public OnceMovedEnumeratorWrapper(IEnumerator<T> src)
            {
                this.src = src;
            }

            bool firstMoveCalled = false;

            public T Current
            {
                get { return src.Current; }
            }

            public void Dispose()
            {
                src.Dispose();
            }

            object IEnumerator.Current
            {
                get { return src.Current; }
            }

            /// <summary>
            /// The first call reports true without moving, because the source already sits on its
            /// first element. Later calls pass through, so {5, 7} yields 5 and then 7.
            /// </summary>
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
        }


        /// <summary>
        /// A single shared instance stands for an empty source, and IsEmpty recognises it by type.
        /// Its MoveNext returns false at once and its Dispose does nothing.
        /// </summary>
        class EmptyEnumerator : IEnumerator<T>
        {
            EmptyEnumerator()
            {
            }

            public static readonly EmptyEnumerator Instance = new EmptyEnumerator();  

            public T Current
            {
                get { throw new NotImplementedException(); }
            }

            public void Dispose()
            {
             
            }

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

           
        }
    }
}
