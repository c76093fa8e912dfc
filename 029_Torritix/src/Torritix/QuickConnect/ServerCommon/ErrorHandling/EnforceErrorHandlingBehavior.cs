/*
 * Provides WCF service behaviors that add an IErrorHandler to every channel dispatcher of the host
 * they are applied to. It also provides two handlers that log each outgoing exception and replace
 * the fault sent to the client. Each behavior is also a BehaviorExtensionElement, so configuration
 * can register it, using BehaviorType and CreateBehavior to obtain the behavior object.
 * SimpleErrorHandler sends an untyped fault with a readable reason. TypedErrorHandler<T> sends a
 * FaultException<T> whose detail is built from the exception text.
 */
namespace Torritix.QuickConnect.ServerCommon.ErrorHandling
{
    using System;
    using System.Collections.ObjectModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    public class EnforceErrorHandlingBehavior : BehaviorExtensionElement, IServiceBehavior
    {
        /// <summary>
        /// One handler instance is shared by all dispatchers of the host.
        /// </summary>
        SimpleErrorHandler errorHandler = new SimpleErrorHandler();

        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            // Runs while the host opens, after its channel dispatchers exist, so each endpoint's
            // dispatcher gets the handler. The other two IServiceBehavior methods add and check
            // nothing.
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(errorHandler);
            }
        }

        public void Validate(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
        }

        #endregion

        public override Type BehaviorType
        {
            get { return typeof(EnforceErrorHandlingBehavior); }
        }

        /// <summary>
        /// Each behavior created from configuration gets its own handler.
        /// </summary>
        protected override object CreateBehavior()
        {
            return new EnforceErrorHandlingBehavior();
        }
    }

    public class EnforceTypedErrorHandlingBehavior<Thandler, Telement> : BehaviorExtensionElement, IServiceBehavior
        where Thandler : IErrorHandler, new()
        where Telement : new()
    {
        /// <summary>
        /// Built once per behavior in the constructor, which the new() constraint allows.
        /// </summary>
        Thandler errorHandler;

        public EnforceTypedErrorHandlingBehavior()
        {
            errorHandler = new Thandler();
        }

        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(errorHandler);
            }
        }

        public void Validate(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
        }

        #endregion

        public override Type BehaviorType
        {
            // Both this and CreateBehavior use Telement, so a host configured through this element
            // receives a Telement instance, not this generic class.
            get { return typeof(Telement); }
        }

        protected override object CreateBehavior()
        {
            return new Telement();
        }
    }

    public class SimpleErrorHandler : IErrorHandler
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returning true tells WCF the error has been handled, so it does not abort the session
        /// and instance context. The debug braces bracket the error entry in the log.
        /// </summary>
        public bool HandleError(Exception error)
        {
            log.Debug("{");

            try
            {
                log.ErrorException("Outgoing exception", error);
                return true;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Replaces the outgoing fault with an untyped FaultException. Its reason is the message
        /// built from the exception, so clients see the cause instead of a generic fault. The code is
        /// named (Sender, as FaultException's default): a client that reads an empty code fails on it.
        /// The fault carries the request's action, as the runtime's own faults do: a duplex client under
        /// Mono takes as its reply only a message whose action its contract names.
        /// </summary>
        public void ProvideFault(Exception error, System.ServiceModel.Channels.MessageVersion version, ref System.ServiceModel.Channels.Message fault)
        {
            string message = Utils.BuildExceptionMessage(error);

            var faultException = new System.ServiceModel.FaultException(message, new System.ServiceModel.FaultCode("Sender"));
            MessageFault messageFault = faultException.CreateMessageFault();
            var context = System.ServiceModel.OperationContext.Current;
            fault = Message.CreateMessage(version, messageFault, context != null ? context.IncomingMessageHeaders.Action : null);
        }

    }

    public class TypedErrorHandler<T> : IErrorHandler
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public bool HandleError(Exception error)
        {
            log.Debug("{");

            try
            {
                log.ErrorException("Outgoing exception", error);
                return true;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void ProvideFault(Exception error, System.ServiceModel.Channels.MessageVersion version, ref System.ServiceModel.Channels.Message fault)
        {
            // T must have a public constructor taking one string, or Activator throws inside
            // ProvideFault. The detail receives error.ToString(), which includes the exception
            // type and stack trace.
            var qcFault = (T)Activator.CreateInstance(typeof(T), error.ToString());
            string message = Utils.BuildExceptionMessage(error);

            var faultException = new System.ServiceModel.FaultException<T>(qcFault, message);
            var messageFault = faultException.CreateMessageFault();

            // The action is an empty string here, whereas SimpleErrorHandler copies the request's
            // action.
            fault = Message.CreateMessage(version, messageFault, string.Empty);
        }
    }
}
