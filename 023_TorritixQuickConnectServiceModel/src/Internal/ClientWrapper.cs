/*
 * Pairs a client object with a cleanup callback, so callers can use a client inside a using block
 * however it must be released. The three Create overloads differ only in what the callback acts
 * on: the client itself, a holder the client was taken from, or nothing at all. Dispose runs the
 * callback and discards any exception it throws.
 */
using System;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class ClientWrapper<T> : IDisposable
    {
        private T client;
        private Action disposeAction;

        private ClientWrapper(T client, Action disposeAction)
        {            
            this.client = client;
            this.disposeAction = disposeAction;
        }

        public static ClientWrapper<T> Create<TImpl>(TImpl impl, Action<TImpl> disposeAction) where TImpl : T
        {
            // Null arguments are rejected up front, so Dispose never calls a null delegate.
            if (impl == null) throw new ArgumentException("impl");
            if (disposeAction == null) throw new ArgumentException("disposeAction");

            return new ClientWrapper<T>(impl, () => disposeAction(impl));
        }

        /// <summary>
        /// accessFunc runs once, here. Client returns that stored result, while disposal acts on
        /// the holder rather than on the client.
        /// </summary>
        public static ClientWrapper<T> Create<THolder>(THolder holder, Func<THolder, T> accessFunc, Action<THolder> disposeAction)
        {
            if (holder == null) throw new ArgumentException("holder");
            if (accessFunc == null) throw new ArgumentException("accessFunc");
            if (disposeAction == null) throw new ArgumentException("disposeAction");
            
            return new ClientWrapper<T>(accessFunc(holder), () => disposeAction(holder));
        }
        
        public static ClientWrapper<T> Create(T t, Action disposeAction)
        {
            if (t == null) throw new ArgumentException("t");            
            if (disposeAction == null) throw new ArgumentException("disposeAction");
            
            return new ClientWrapper<T>(t, disposeAction);
        }

        public T Client
        {
            get { return client; }
        }

        /// <summary>
        /// There is no guard against repeated calls, so each call to Dispose runs the callback
        /// again. Swallowing exceptions means cleanup failures are never reported to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                disposeAction();
            }
            catch (Exception)
            {
            }
        }
    }
}
