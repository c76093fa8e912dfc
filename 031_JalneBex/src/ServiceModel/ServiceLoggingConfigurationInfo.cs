using System;
using System.Runtime.Serialization;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// The service's logging settings: file log level, event log level and log folder.
    /// </summary>
    [DataContract]
    public class ServiceLoggingConfigurationInfo
    {
        [DataMember]
        private string _fileLogLevel = "Info";

        [DataMember]
        private Int32 _eventLogLevel = 3;

        [DataMember]
        private string _logPath;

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
    }
}
