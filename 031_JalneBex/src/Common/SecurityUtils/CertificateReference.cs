using System;

namespace JalneBex.Common.SecurityUtils
{
    /// <summary>
    ///     Type used for configuring the certificate used for communications.
    /// </summary>
    public class CertificateReference
    {
        /// <summary>
        ///     Certificate store name.
        /// </summary>
        string m_storeName;

        /// <summary>
        /// All four settings are free text with no validation in their setters, so null, empty or
        /// misspelled values are stored as given.
        /// </summary>
        public string StoreName
        {
            get { return m_storeName; }
            set { m_storeName = value; }
        }

        /// <summary>
        ///     Certificate store location.
        /// </summary>
        string m_storeLocation;

        /// <summary>
        /// Stays null until set, like the other settings, since no constructor assigns defaults.
        /// </summary>
        public string StoreLocation
        {
            get { return m_storeLocation; }
            set { m_storeLocation = value; }
        }

        /// <summary>
        ///     Value indicating how to find the certificate in the certificate store.
        /// </summary>
        string m_findType;

        public string FindType
        {
            get { return m_findType; }
            set { m_findType = value; }
        }

        /// <summary>
        ///     Value to use to find the certificate. This value is tied to the FindType value.
        /// </summary>
        string m_findValue;

        /// <summary>
        /// Kept as plain text whatever FindType holds, and nothing here checks that the two agree,
        /// so a change to FindType may need a matching change here.
        /// </summary>
        public string FindValue
        {
            get { return m_findValue; }
            set { m_findValue = value; }
        }
    }

    /// <summary>
    ///     Defines a CertificateLoadException type.
    /// </summary>
    public class CertificateLoadException : ApplicationException
    {
        /// <summary>
        ///     Creates a new CertificateLoadException
        /// </summary>
        /// <param name="msg">
        ///     The error message.
        /// </param>
        public CertificateLoadException(string msg) : base(msg)
        {
        }

        /// <summary>
        ///     Creates a new CertificateLoadException that contains an inner exception.
        /// </summary>
        /// <param name="msg">
        ///     The error message.
        /// </param>
        /// <param name="innerException">
        ///     A more detailed exception to include with this exception.
        /// </param>
        public CertificateLoadException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
