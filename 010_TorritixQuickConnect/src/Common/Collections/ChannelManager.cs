/*
 * Hands out paged access to enumerations held under Guid cookies. CreateChannel wraps an
 * enumerable in an EnumeratorHolder and returns a fresh cookie. Each GetEntries call pulls the
 * next page from that same stored enumerator. DisposeChannel releases the enumerator and forgets
 * the cookie. The cookie dictionary is the only shared state and is guarded by one
 * ReaderWriterLock: the writer lock for create and dispose, the reader lock for lookups. Because
 * the enumerator keeps its position between calls, pages come out in sequence, and an exhausted
 * channel returns empty lists until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torritix.QuickConnect.Common.Collections
{
    public class ChannelManager
    {
        /// <summary>
        /// Owns one enumerator over the source sequence, created once in the constructor, so later
        /// reads carry on where earlier ones stopped.
        /// </summary>
        internal class EnumeratorHolder<T> : IDisposable where T : class
        {
            private IEnumerator<T> enumerator;

            public EnumeratorHolder(IEnumerable<T> enumerable)
            {
                this.enumerator = this.CreateAsyncIterator(enumerable);
            }

            public IEnumerator<T> Enumerator
            {
                get { return enumerator; }
            }

            private IEnumerator<T> CreateAsyncIterator(IEnumerable<T> enumerable)
            {
                // Iterates through InternalAsyncIterator with a buffer size of 1000 and
                // UseThreadPool set. GetEnumerator is called here, so the enumerator already
                // exists when the holder is cached.
                return new InternalAsyncIterator<T>(enumerable)
                {
                    BufferSize = 1000,
                    UseThreadPool = true
                }.GetEnumerator();
            }
            #region IDisposable Members

            public void Dispose()
            {
                if (this.enumerator != null)
                {
                    this.enumerator.Dispose();
                }
                // Clearing the field makes a second Dispose call do nothing.
                this.enumerator = null;
            }

            #endregion
        }
        #region Private members

        // After the command execution we have a list of interested clients waiting for result with unique cookie
        private readonly IDictionary<Guid, KeyValuePair<Type, IDisposable> > channelCache = 
            new Dictionary<Guid, KeyValuePair<Type, IDisposable>>();
        private readonly System.Threading.ReaderWriterLock rwlockForChannelCache = new System.Threading.ReaderWriterLock();
        #endregion
        #region Internal methods
        // Store enumerator in a local cache and return cookie for it
        public Guid CreateChannel<T>(IEnumerable<T> enumerable) where T : class
        {
            Guid channelCookie = Guid.NewGuid();
            rwlockForChannelCache.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // The indexer assigns instead of calling Add, so an existing cookie would be
                // overwritten rather than raise an exception.
                channelCache[channelCookie] = new KeyValuePair<Type, IDisposable>(typeof(T), new EnumeratorHolder<T>(enumerable));
            }
            finally
            {
                rwlockForChannelCache.ReleaseWriterLock();
            }
            return channelCookie;
        }

        // Release the enumerator stored in local cache for the cookie
        public bool DisposeChannel(Guid cookie)
        {
            rwlockForChannelCache.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // An unknown or already disposed cookie returns false without throwing.
                if (channelCache.ContainsKey(cookie))
                {
                    // Dispose enumerator
                    channelCache[cookie].Value.Dispose();
                    return channelCache.Remove(cookie);
                }
                return false;
            }
            finally
            {
                rwlockForChannelCache.ReleaseWriterLock();
            }
        }

        public bool CheckCookieUsing(Guid cookie)
        {
            rwlockForChannelCache.AcquireReaderLock(Timeout.Infinite);
            try
            {
                return channelCache.ContainsKey(cookie);
            }
            finally
            {
                rwlockForChannelCache.ReleaseReaderLock();
            }
        }

        // Get next portion of entries with corresponding cookie
        public IList<T> GetEntries<T>(Guid cookie, int pageSize) where T : class
        {
            // Throws ArgumentOutOfRangeException for an unknown cookie, and ArgumentException when
            // the channel was created for a different T.
            IEnumerator<T> enumerator = GetEnumerator<T>(cookie);

            IList<T> result = new List<T>();
            int count = 0;
            // MoveNext runs before the count check, so the loop stops right after adding the
            // pageSize-th item without consuming an extra one. With pageSize 3 and five items
            // left, this call returns three and the next call returns two. A pageSize of zero or
            // less still yields one item when any remain.
            while (enumerator.MoveNext())
            {
                result.Add(enumerator.Current);
                count++;
                if (count >= pageSize)
                    break;
            }

            return result;
        }

        private IEnumerator<T> GetEnumerator<T>(Guid cookie) where T : class
        {
            rwlockForChannelCache.AcquireReaderLock(Timeout.Infinite);
            try
            {
                KeyValuePair<Type, IDisposable> cachedValue;
                if (!channelCache.TryGetValue(cookie, out cachedValue))
                {
                    throw new ArgumentOutOfRangeException("cookie");
                }
                // The as-cast yields null when the channel was created with another element type,
                // because generic classes are invariant: EnumeratorHolder<string> is not an
                // EnumeratorHolder<object>.
                EnumeratorHolder<T> holder = cachedValue.Value as EnumeratorHolder<T>;
                if (holder == null)
                {
                    throw new ArgumentException("cookie");
                }
                return holder.Enumerator;
            }
            finally
            {
                rwlockForChannelCache.ReleaseReaderLock();
            }
        }

        #endregion
    }
}
