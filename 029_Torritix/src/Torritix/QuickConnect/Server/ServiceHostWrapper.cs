/*
 * Wraps a ServiceHost built by a factory delegate in a state machine with closed, opened and error
 * states. Each state's Open or Close does its work and then replaces the wrapper's state field.
 * Opening from closed builds a fresh host and opens it. Any exception from building or opening is
 * kept in an error state instead of being thrown. Opening from the error state retries, and
 * opening while already opened throws. ServiceHostWrapperFactory builds the delegate so that the
 * customizer runs on every new host before it is opened.
 */
using System;
using System.ServiceModel;
using NLog;
using ServerCommon.ServiceHostConfiguration;

namespace Torritix.QuickConnect.Server
{
    class ServiceHostWrapper : IServiceHostWrapper
    {
        /// <summary>
        /// Base state: Open and Close do nothing, and Error and ServiceHost are null, so only the
        /// states that override them change behavior.
        /// </summary>
        private class ServiceHostState
        {
            public ServiceHostWrapper Wrapper { get; private set; }

            public ServiceHostState(ServiceHostWrapper wrapper)
            {
                Wrapper = wrapper;
            }

            public virtual void Open()
            {
            }

            public virtual void Close()
            {
            }

            public virtual Exception Error
            {
                get { return null; }
            }

            public virtual ServiceHost ServiceHost {
                get { return null; }
            }
        }

        private class ClosedState : ServiceHostState
        {
            public ClosedState(ServiceHostWrapper wrapper)
                : base(wrapper)
            {
            }

            /// <summary>
            /// The factory is called on every open, so a wrapper that is reopened gets a new
            /// ServiceHost instead of reusing the closed one. Errors from the factory, the
            /// customizer or Open end up in ErrorState, and Wrapper.Open then returns false.
            /// </summary>
            public override void Open()
            {
                try
                {
                    var serviceHost = Wrapper.factoryMethod();
                    serviceHost.Open();
                    // The state changes only after Open has returned, so a host that failed to
                    // open is never exposed through ServiceHost.
                    Wrapper.state = new OpenedState(Wrapper, serviceHost);
                }
                catch (Exception ex)
                {
                    Wrapper.state = new ErrorState(Wrapper, ex);
                }
            }
        }

        private class OpenedState : ServiceHostState
        {
            private ServiceHost serviceHost;

            public OpenedState(ServiceHostWrapper wrapper, ServiceHost serviceHost)
                : base(wrapper)
            {
                this.serviceHost = serviceHost;
            }

            public override void Open()
            {
                // Opening an already opened wrapper is a caller error, and it is thrown to the
                // caller rather than captured in ErrorState.
                throw new InvalidOperationException();
            }

            public override void Close()
            {
                try
                {
                    serviceHost.Close();
                }
                catch (Exception ex)
                {
                    log.DebugException(string.Format("can't close serviceHost {0}", Wrapper.name), ex);
                }
                
                // A failed close is only logged, and the state still becomes closed, so the next
                // Open builds a new host.
                Wrapper.state = new ClosedState(Wrapper);
            }

            public override ServiceHost ServiceHost
            {
                get { return serviceHost; }
            }
        }

        private class ErrorState : ServiceHostState
        {
            private Exception exception;

            public ErrorState(ServiceHostWrapper wrapper, Exception exception)
                : base(wrapper)
            {
                this.exception = exception;
            }

            public override void Open()
            {
                // A retry goes through a new ClosedState so it takes the same creation path. It
                // ends opened, or in a new ErrorState holding the latest exception.
                Wrapper.state = new ClosedState(Wrapper);
                Wrapper.state.Open();
            }

            public override Exception Error
            {
                get { return exception; }
            }
        }

        private static Logger log = LogManager.GetCurrentClassLogger();
        private string name;
        private Func<ServiceHost> factoryMethod;
        private ServiceHostState state;

        public ServiceHostWrapper(string name, Func<ServiceHost> factoryMethod)
        {
            this.name = name;
            this.factoryMethod = factoryMethod;

            state = new ClosedState(this);
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Returns true only if the wrapper is opened after the attempt. False means Error holds
        /// the exception, and calling it while opened throws instead.
        /// </summary>
        public bool Open()
        {
            state.Open();

            return IsInOpenedState;
        }

        /// <summary>
        /// In the closed or error state this does nothing, so an error state keeps its exception.
        /// </summary>
        public void Close()
        {
            state.Close();
        }

        public Exception Error
        {
            get { return state.Error; }
        }

        public bool IsInErrorState
        {
            get { return state is ErrorState; }
        }

        public bool IsInOpenedState
        {
            get { return state is OpenedState; }
        }

        /// <summary>
        /// Null unless the wrapper is opened.
        /// </summary>
        public ServiceHost ServiceHost
        {
            get { return state.ServiceHost; }
        }
    }

    public class ServiceHostWrapperFactory : IServiceHostWrapperFactory
    {
        #region IServiceHostWrapperFactory Members

        public IServiceHostWrapper CreateServiceHostWrapper(string name, Func<ServiceHost> factoryMethod, IServiceHostCustomizer customizer)
        {
            // The customizer runs inside the delegate, so it applies to every host that is built,
            // and its failures also lead to ErrorState.
            return new ServiceHostWrapper(name, () => customizer.ApplyCustomization(factoryMethod()));
        }

        public IServiceHostWrapper CreateServiceHostWrapper(string name, Type serviceType, IServiceHostCustomizer customizer)
        {
            // The host is created with an empty base-address array, so it gets no base addresses
            // here.
            return new ServiceHostWrapper(name, () => customizer.ApplyCustomization(new ServiceHost(serviceType, new Uri[0])));
        }

        public IServiceHostWrapper CreateServiceHostWrapper(string name, object serviceInstance, IServiceHostCustomizer customizer)
        {
            // The same service instance is passed to every host built on each reopen.
            return new ServiceHostWrapper(name, () => customizer.ApplyCustomization(new ServiceHost(serviceInstance, new Uri[0])));
        }

        #endregion
    }
}
