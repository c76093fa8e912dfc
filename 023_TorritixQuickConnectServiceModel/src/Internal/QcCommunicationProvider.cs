/*
 * Chooses the authentication flavour for a connection and hands out the matching manager, options
 * and client factory. Client-certificate mode applies only when the two-argument constructor
 * forces it; otherwise a non-empty UserName selects user name mode, and anything else gets the
 * plain base types. GetCommunicationManager and GetCommunicationOptions use the same precedence.
 * GetClientFactory looks only at UserName, so a forced client certificate combined with a user
 * name yields a client-certificate manager together with QcServiceClientFactoryEx.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal.Cert;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    internal class QcCommunicationProvider
    {
        /// <summary>
        /// Stays false unless the two-argument constructor sets it.
        /// </summary>
        private bool forceToUseClientCertificate;

        private QcServiceConnectionParameters ConnectionParameters { get; set; }

        private bool IsUserNameAuthentication
        {
            get { return !string.IsNullOrEmpty(ConnectionParameters.UserName); }
        }

        private bool IsClientCertificateAuthentication
        {
            get { return forceToUseClientCertificate; }
        }

        public QcCommunicationProvider(QcServiceConnectionParameters connectionParameters)
        {
            if (connectionParameters == null) throw new ArgumentNullException("connectionParameters");

            ConnectionParameters = connectionParameters;
        }

        public QcCommunicationProvider(QcServiceConnectionParameters connectionParameters, bool forceToUseClientCertificate) : this(connectionParameters)
        {
            this.forceToUseClientCertificate = forceToUseClientCertificate;
        }

        /// <summary>
        /// Checked in order: forced client certificate first, then user name, so forcing wins even
        /// when a user name is set.
        /// </summary>
        public QcCommunicationManager GetCommunicationManager()
        {
            QcCommunicationManager qcCommunicationManager = null;

            if (IsClientCertificateAuthentication)
            {
                qcCommunicationManager = new ClientCertQcCommunicationManager(ConnectionParameters);
            }
            else if (IsUserNameAuthentication)
            {
                qcCommunicationManager = new UserNameQcCommunicationManager(ConnectionParameters);
            }
            else
            {
                qcCommunicationManager = new QcCommunicationManager(ConnectionParameters);
            }

            return qcCommunicationManager;
        }

        public QcServiceClientFactory GetClientFactory()
        {
            // Any non-empty UserName selects the extended factory, which fills in the user name,
            // password and certificate settings; all other cases get the plain factory.
            QcServiceClientFactory factory = IsUserNameAuthentication ? new QcServiceClientFactoryEx(ConnectionParameters) : new QcServiceClientFactory();
            return factory;
        }

        /// <summary>
        /// Must keep the same precedence as GetCommunicationManager, so the options match the
        /// manager built for the same parameters.
        /// </summary>
        public CommunicationOptions GetCommunicationOptions()
        {
            CommunicationOptions options = null;

            if (IsClientCertificateAuthentication)
            {
                 options = new ClientCertificateOptions(ConnectionParameters);
            }
            else if (IsUserNameAuthentication)
            {
                options = new UserNameOptions(ConnectionParameters);
            }
            else
            {
                options = new CommunicationOptions(ConnectionParameters);
            }

            return options;
        }
    }
}
