/*
 * SMTP server settings for EmailConfig, with the password kept in a SecureParameter rather than a
 * string. The defaults are port 25, credentials on and SSL off, and the password starts as an
 * empty SecureParameter instead of null.
 */
using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class EmailSmtpConfig : IEmailConfigBase
    {
        private const int DEF_PORT = 25;

        private int _smtpPort = DEF_PORT;
        private string _smtpServer;
        /// <summary>
        /// Because credentials default to on, a config read from XML without smtpUseCredentials
        /// still reports UseCredentials as true.
        /// </summary>
        private bool _useCredentials = true;
        private string _userName;
        private SecureParameter _userPassword = new SecureParameter();
        private bool _useSSL;
        private string _senderEmail;
        private String _senderName;

        public string SmtpServer
        {
            get { return _smtpServer; }
            set { _smtpServer = value; }
        }

        public int SmtpPort
        {
            get { return _smtpPort; }
            set { _smtpPort = value; }
        }

        public bool UseCredentials
        {
            get { return _useCredentials; }
            set { _useCredentials = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public SecureParameter UserPassword
        {
            get { return _userPassword; }
            set { _userPassword = value; }
        }

        public bool UseSSL
        {
            get { return _useSSL; }
            set { _useSSL = value; }
        }

        public string SenderEmail
        {
            get
            {
                return _senderEmail;
            }
            set
            {
                _senderEmail = value;
            }
        }

        public string SenderName
        {
            get
            {
                return _senderName;
            }
            set { _senderName = value; }
        }

        public IEnumerable<SecureParameter> GetSecureParameters()
        {
            // Returns a new one-item list holding the password object itself, not a copy, so
            // changes made through the list reach this config.
            List<SecureParameter> secureParams = new List<SecureParameter>();
            secureParams.Add(_userPassword);

            return secureParams;
        }
    }
}
