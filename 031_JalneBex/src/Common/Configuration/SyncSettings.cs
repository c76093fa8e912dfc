using System;
using System.Xml;

namespace JalneBex.Common.Configuration
{
    /// <summary>
    /// Serialization class for SyncSettings objects
    /// </summary>
    public class SyncSettings : ConfigurationObject<SyncSettings>
    {
        //  Do not serialize this directly.  This should only be created by the SyncSettingsFactory, or be assigned by ReadXml/WriteXml
        private SyncSettingsBase innerSettings;

        /// <summary>
        /// Constructor
        /// </summary>
        public SyncSettings()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal SyncSettings(SyncSettingsBase settings) : base()
        {
            // Without this check a null would only fail later, in Type or in WriteXml.
            if (settings == null) throw new ArgumentNullException();

            innerSettings = settings;
        }

        /// <summary>
        /// Return the type of sync settings this object represents
        /// </summary>
        public SyncSettingsType Type
        {
            // On an instance made with the parameterless constructor, innerSettings stays null
            // until ReadXml, so this throws NullReferenceException.
            get { return this.innerSettings.Type; }
        }

        /// <summary>
        /// Return the sync settings as ProvisionSyncSettings
        /// </summary>
        public ProvisionSyncSettings AsProvisionSyncSettings
        {
            // Each As... property returns null when the inner settings are of another kind.
            get { return this.innerSettings as ProvisionSyncSettings; }
        }

        /// <summary>
        /// Return the sync settings as DeprovisionSyncSettings
        /// </summary>
        public DeprovisionSyncSettings AsDeprovisionSyncSettings
        {
            get { return this.innerSettings as DeprovisionSyncSettings; }
        }

        /// <summary>
        /// Return the sync settings as UpdateSyncSettings
        /// </summary>
        public UpdateSyncSettings AsUpdateSyncSettings
        {
            get { return this.innerSettings as UpdateSyncSettings; }
        }

        /// <summary>
        /// Serializing method
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // The serializer picks the concrete settings type, replacing whatever was held before.
            this.innerSettings = SyncSettingsSerializer.ReadXml(reader);
        }

        /// <summary>
        /// Serializing method
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            SyncSettingsSerializer.WriteXml(writer, this.innerSettings );
        }

        internal SyncSettingsBase InnerSettings
        {
            get { return this.innerSettings; }
        }
    }
}
