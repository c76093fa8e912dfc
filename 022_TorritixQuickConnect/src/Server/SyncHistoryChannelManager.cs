using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.Server.Extensions;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// The channels one service session (or one remote connector) opens: each channel pages through
    /// an enumeration that is read ahead on the thread pool, at most bufferSize items ahead.
    /// All channels still open are disposed together when the session ends.
    /// </summary>
    public class SyncHistoryChannelManager
    {
        private const int DefaultBufferSize = 1000;

        private readonly Dictionary<Guid, IDisposable> channels = new Dictionary<Guid, IDisposable>();

        public Guid CreateChannel<T>(IEnumerable<T> enumerable) where T : class
        {
            return CreateChannel(enumerable, DefaultBufferSize);
        }

        public Guid CreateChannel<T>(IEnumerable<T> enumerable, int bufferSize) where T : class
        {
            IEnumerator<T> enumerator = new InternalAsyncIterator<T>(enumerable)
            {
                BufferSize = Math.Max(1, bufferSize),
                UseThreadPool = true
            }.GetEnumerator();
            Guid cookie = Guid.NewGuid();
            lock (channels)
            {
                channels[cookie] = enumerator;
            }
            return cookie;
        }

        /// <summary>
        /// A channel over an enumeration whose item type is known only at run time.
        /// </summary>
        internal Guid CreateChannel(EnumerableDescriptor descriptor, int bufferSize)
        {
            MethodInfo createChannel = typeof(SyncHistoryChannelManager).GetMethods()
                .Single(m => m.Name == "CreateChannel" && m.IsGenericMethodDefinition && m.GetParameters().Length == 2);
            return (Guid)createChannel.MakeGenericMethod(descriptor.ResultType)
                .Invoke(this, new object[] { descriptor.Enumerable, bufferSize });
        }

        /// <summary>
        /// Returns the next page of at most pageSize items; an empty page means the channel is exhausted.
        /// </summary>
        public IList<T> GetNextItems<T>(Guid cookie, int pageSize) where T : class
        {
            IDisposable channel;
            lock (channels)
            {
                if (!channels.TryGetValue(cookie, out channel))
                {
                    throw new ArgumentOutOfRangeException("cookie");
                }
            }
            var enumerator = channel as IEnumerator<T>;
            if (enumerator == null)
            {
                throw new ArgumentException("cookie");
            }
            var result = new List<T>();
            while (result.Count < Math.Max(1, pageSize) && enumerator.MoveNext())
            {
                result.Add(enumerator.Current);
            }
            return result;
        }

        public bool DisposeChannel(Guid cookie)
        {
            IDisposable channel;
            lock (channels)
            {
                if (!channels.TryGetValue(cookie, out channel))
                {
                    return false;
                }
                channels.Remove(cookie);
            }
            channel.Dispose();
            return true;
        }

        public void DisposeAllChannels()
        {
            List<IDisposable> all;
            lock (channels)
            {
                all = channels.Values.ToList();
                channels.Clear();
            }
            all.ForEach(c => c.Dispose());
        }
    }
}
