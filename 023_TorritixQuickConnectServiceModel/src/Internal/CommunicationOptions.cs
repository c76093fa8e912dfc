using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using Torritix.QuickConnect.ServiceModel.Internal.Cert;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Class provides methods to set the communication options using the service client.
    /// </summary>
    internal class CommunicationOptions
    {
        /// <summary>
        /// Read by subclasses when they apply credentials, for example the user name and password.
        /// </summary>
        public QcServiceConnectionParameters ConnectionParameters { get; private set; }

        /// <summary>
        /// Initializes an instance of the class.
        /// </summary>
        public CommunicationOptions(QcServiceConnectionParameters connectionParameters)
        {
            ConnectionParameters = connectionParameters;
        }

        /// <summary>
        /// Sets the communication options for the service client
        /// </summary>
        /// <param name="clientCredentials">Client credentials object.</param>
        public virtual void SetOptions(ClientCredentials clientCredentials)
        {
        }
    }

    /// <summary>
    /// Class provides methods to set the communication options using the service client with user name provided.
    /// </summary>
    internal class UserNameOptions : CommunicationOptions
    {
        /// <summary>
        /// Initializes an instance of the class.
        /// </summary>
        public UserNameOptions(QcServiceConnectionParameters connectionParameters) : base(connectionParameters)
        {
        }

        /// <summary>
        /// Sets the communication options for the service client
        /// </summary>
        /// <param name="clientCredentials">Client credentials object.</param>
        public override void SetOptions(ClientCredentials clientCredentials)
        {
            // All four steps run before the client opens; WCF rejects credential changes once the
            // channel is open. Custom validation mode and the validator are set together, because
            // Custom mode needs a validator to be present.
            SetSertificate(clientCredentials);
            SetBehavior(clientCredentials);
            SetValidator(clientCredentials);
            SetUserName(clientCredentials);
        }

        /// <summary>
        /// Sets the login and password for the client which is used to
        /// authenticate to the service.
        /// If the login is not provided the option is ignored.
        /// </summary>
        /// <param name="clientCredentials">Client credentials.</param>
        private void SetUserName(ClientCredentials clientCredentials)
        {
            // A null credentials object is skipped without error, as in every step here.
            if (clientCredentials == null)
            {
                return;
            }
            // With no user name, no password is sent either, and only the certificate settings
            // apply.
            if (!string.IsNullOrEmpty(ConnectionParameters.UserName))
            {
                clientCredentials.UserName.UserName = ConnectionParameters.UserName;
                // The stored password is turned into a plain string only at the moment it is
                // assigned to the credentials.
                clientCredentials.UserName.Password = ConvertationManager.ConvertToString(ConnectionParameters.UserPassword);
            }
        }

        /// <summary>
        /// Sets the client credentials behavior.
        /// </summary>
        /// <param name="clientCredentials">Client credentials.</param>
        private static void SetBehavior(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null)
            {
                return;
            }
            // Custom mode hands all service certificate checks to the validator set in
            // SetValidator.
            clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
            clientCredentials.ServiceCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
        }

        /// <summary>
        /// Sets the service certificate validator.
        /// </summary>
        /// <param name="clientCredentials">Client credentials.</param>
        private static void SetValidator(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null)
            {
                return;
            }
            // A new validator instance is made for every client configured.
            clientCredentials.ServiceCertificate.Authentication.CustomCertificateValidator = new CustomCertificateValidator();
        }

        /// <summary>
        /// Sets the client certificate.
        /// </summary>
        /// <param name="clientCredentials">Client credentials.</param>
        private static void SetSertificate(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null)
            {
                return;
            }
            // The same store certificate is used for user name and certificate connections.
            clientCredentials.ClientCertificate.Certificate = CertificateStore.ClientCertificate;
        }
    }

    /// <summary>
    /// Class provides methods to set the communication options using the service client with certificate  provided.
    /// </summary>
    internal class ClientCertificateOptions : CommunicationOptions
    {
        /// <summary>
        /// Initializes an instance of the class.
        /// </summary>
        public ClientCertificateOptions(QcServiceConnectionParameters connectionParameters) : base(connectionParameters)
        {
        }

        /// <summary>
        /// Sets the communication options for the service client
        /// </summary>
        /// <param name="clientCredentials">Client credentials object.</param>
        public override void SetOptions(ClientCredentials clientCredentials)
        {
            // Same certificate steps as the user name options, with no user name step.
            SetSertificate(clientCredentials);
            SetBehavior(clientCredentials);
            SetValidator(clientCredentials);
        }

        /// <summary>
        /// Sets the client credentials behavior.
        /// </summary>
        /// <param name="clientCredentials">Client credentials.</param>
        private static void SetBehavior(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null)
            {
                return;
            }
            clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
            clientCredentials.ServiceCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
        }

        /// <summary>
        /// Sets the service certificate validator.
        /// </summary>
        /// <param name="clientCredentials">Client credentials.</param>
        private static void SetValidator(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null)
            {
                return;
            }
            clientCredentials.ServiceCertificate.Authentication.CustomCertificateValidator = new CustomCertificateValidator();
        }

        /// <summary>
        /// Sets the client certificate.
        /// </summary>
        /// <param name="clientCredentials">Client credentials.</param>
        private static void SetSertificate(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null)
            {
                return;
            }
            clientCredentials.ClientCertificate.Certificate = CertificateStore.ClientCertificate;
        }
    }

    /// <summary>
    ///Class provides util methods related to the communication manager and options classes. 
    /// </summary>
    internal static class CommunicationUtils
    {
        /// <summary>
        /// Binding, address and credentials all come from one provider, so they match. Options are
        /// applied after the factory creates the client and before the caller can open it.
        /// </summary>
        public static ClientWrapper<T> CreateConfiguredClient<T, Timpl>(QcCommunicationProvider communicationProvider, Func<Binding, EndpointAddress, Timpl> factoryFunc, string wcfServiceName, string servicePathLocal)
            where T : class
            where Timpl : ClientBase<T>, T
        {
            QcCommunicationManager comManager = communicationProvider.GetCommunicationManager();
            CommunicationOptions comOptions = communicationProvider.GetCommunicationOptions();

            Binding binding = comManager.CreateBinding();
            EndpointAddress endpointAddress = comManager.CreateEndpointAddress(wcfServiceName, servicePathLocal);
            Timpl client = factoryFunc.Invoke(binding, endpointAddress);
            comOptions.SetOptions(client.ClientCredentials);
            // Mono reads the contract's [ServiceKnownType] types only through this behavior.
            KnownTypesSerializerBehavior.Apply(client.Endpoint);
            // The wrapper is given Close as its release action.
            return ClientWrapper<T>.Create(client, ((i) => { i.Close(); }));
        }

        /// <summary>
        /// Same as above, for duplex clients that need an InstanceContext for callbacks.
        /// </summary>
        public static ClientWrapper<T> CreateConfiguredClient<T, Timpl>(InstanceContext instanceContext, QcCommunicationProvider communicationProvider, Func<InstanceContext, Binding, EndpointAddress, Timpl> factoryFunc, string wcfServiceName, string servicePathLocal)
            where T : class
            where Timpl : ClientBase<T>, T
        {
            QcCommunicationManager comManager = communicationProvider.GetCommunicationManager();
            CommunicationOptions comOptions = communicationProvider.GetCommunicationOptions();

            Binding binding = comManager.CreateBinding();
            EndpointAddress endpointAddress = comManager.CreateEndpointAddress(wcfServiceName, servicePathLocal);
            Timpl client = factoryFunc.Invoke(instanceContext, binding, endpointAddress);
            comOptions.SetOptions(client.ClientCredentials);
            KnownTypesSerializerBehavior.Apply(client.Endpoint);
            return ClientWrapper<T>.Create(client, ((i) => { i.Close(); }));
        }

        /// <summary>
        /// Returns the bare client, so the caller must close it.
        /// </summary>
        public static Timpl CreateConfiguredClientImpl<T, Timpl>(InstanceContext instanceContext, QcCommunicationProvider communicationProvider, Func<InstanceContext, Binding, EndpointAddress, Timpl> factoryFunc, string wcfServiceName, string servicePathLocal)
            where T : class
            where Timpl : ClientBase<T>, T
        {
            QcCommunicationManager comManager = communicationProvider.GetCommunicationManager();
            CommunicationOptions comOptions = communicationProvider.GetCommunicationOptions();

            Binding binding = comManager.CreateBinding();
            EndpointAddress endpointAddress = comManager.CreateEndpointAddress(wcfServiceName, servicePathLocal);
            Timpl client = factoryFunc.Invoke(instanceContext, binding, endpointAddress);
            comOptions.SetOptions(client.ClientCredentials);
            KnownTypesSerializerBehavior.Apply(client.Endpoint);
            return client;
        }
    }
}
