/*
 * Holds the settings for clearing sync history: whether all records are cleared or only those
 * older than a number of days, plus the id kept by the base class. WriteXml emits one
 * clearSyncHistorySettings element with id, clearType and olderThanDays attributes, and ReadXml
 * reads those same attributes back, so a written element round-trips. Any attribute missing on
 * read leaves the current value in place, which starts at AllRecords and 1 day.
 */
using System;

namespace JalneBex.Common.Configuration
{
    public class ClearSyncHistorySettings : IdentifiedConfigurationObject<ClearSyncHistorySettings>
    {
        #region private member variables
        private ClearSyncHistorySettingsType type = ClearSyncHistorySettingsType.AllRecords;
        private Int32 olderThanDays = 1;

        private const String clearSyncHistorySettingsTag = "clearSyncHistorySettings";
        private const String clearTypeAttributeName = "clearType";
        private const String olderThanDaysAttributeName = "olderThanDays";
        private const String idAttributeName = "id";
        #endregion
        #region ClearSyncHistorySettings Ctors

        /// <summary>
        /// ctor
        /// </summary>
        public ClearSyncHistorySettings()
        {
        }

        public ClearSyncHistorySettings(Guid id)
            : base(id)
        {
        }

        #endregion



        #region public Type
        /// <summary>
        /// Get or set the type.
        /// </summary>
        /// <value>Type.</value>
        public ClearSyncHistorySettingsType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }
        #endregion

        #region public OlderThanDays
        /// <summary>
        /// Get or set the number of days.
        /// </summary>
        /// <value>ClearSyncHistorySettings olderThanDays .</value>
        public Int32 OlderThanDays
        {
            get
            {
                return this.olderThanDays;
            }
            set
            {
                // Any value is stored unchecked, including zero or negative day counts.
                this.olderThanDays = value;
            }
        }
        #endregion

        #region public Xml Serialization / Deserialization

        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Loops until the reader has no more nodes, so elements after the settings element are
            // visited too; only element nodes are examined, while text and end tags are skipped.
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    String name = reader.Name;
                    switch (name)
                    {
                        case ClearSyncHistorySettings.clearSyncHistorySettingsTag:
                            if (reader.MoveToAttribute(idAttributeName))
                            {
                                // Accepts the braced "B" form that WriteXml writes; a malformed id
                                // makes the Guid constructor throw FormatException.
                                this.Id = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(clearTypeAttributeName))
                            {
                                String value = reader.ReadContentAsString();
                                // Enum.Parse is case-sensitive in this overload and throws
                                // ArgumentException for a name that is not a
                                // ClearSyncHistorySettingsType member; WriteXml writes the member
                                // name, so its own output parses back.
                                this.type = (ClearSyncHistorySettingsType) Enum.Parse(typeof(ClearSyncHistorySettingsType), value);
                            }
                            if (reader.MoveToAttribute(olderThanDaysAttributeName))
                            {
                                // ReadContentAsInt follows XML number rules, matching
                                // XmlConvert.ToString on write, so the day count does not depend
                                // on the current culture.
                                this.olderThanDays = reader.ReadContentAsInt();
                            }
                            break;
                        default:
                            // Unrecognised elements are only logged, and reading continues with
                            // the next node.
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(ClearSyncHistorySettings.clearSyncHistorySettingsTag);
            // The "B" format wraps the GUID in braces, which is the form ReadXml parses back.
            writer.WriteAttributeString(ClearSyncHistorySettings.idAttributeName, this.Id.ToString("B"));

            writer.WriteAttributeString(ClearSyncHistorySettings.clearTypeAttributeName, this.type.ToString());
            writer.WriteAttributeString(ClearSyncHistorySettings.olderThanDaysAttributeName, System.Xml.XmlConvert.ToString(this.olderThanDays));
            writer.WriteEndElement();
        }
        #endregion

        //logger
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
