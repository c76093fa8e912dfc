// ReSharper disable once CheckNamespace

using System;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Holds logging settings as a data contract whose serialized members are the private fields
    /// behind these plain properties.
    /// </summary>
    [DataContract]
    public class ServiceLoggingConfigurationInfo
    {
        #region Data Members

        /// <summary>
        /// DataContractSerializer does not run field initializers, so these defaults apply only to
        /// objects created with new; a deserialized object missing a member gets null or 0.
        /// </summary>
        [DataMember]
        private string _fileLogLevel = "Info";

        [DataMember]
        private Int32 _eventLogLevel = 3;

        [DataMember]
        private string _logPath;

        #endregion

        #region Properties

        public string FileLogLevel
        {
            get { return _fileLogLevel; }
            set { _fileLogLevel = value; }
        }


        public Int32 EventLogLevel
        {
            get { return _eventLogLevel; }
            set { _eventLogLevel = value; }
        }


        public string LogPath
        {
            get { return _logPath; }
            set { _logPath = value; }
        }

        #endregion
    }
}
