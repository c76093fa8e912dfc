/*
 * Describes one parameter of a stored query: its name, the attribute it binds to, its direction,
 * an optional database type and a default value. It converts itself to and from a
 * queryParameterInfo XML element. WriteXml stores the enums as their names, and ReadXml parses
 * them back with Enum.Parse, so both methods must keep the same attribute names. Only the
 * constructors and ReadXml set Name and DefaultValue.
 */
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using NLog;

namespace JalneBex.ConnectorModel.QueryContainers
{
    public class ParameterInfo : IXmlSerializable
    {

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region Fields
        private string _name;
        private string _attributeName;
        private string _defaultValue;
        private ParameterDirection _direction;
        /// <summary>
        /// Nullable, and null means no database type was given, as with the parameterless
        /// constructor.
        /// </summary>
        private DbType? _type;


        #endregion
        public ParameterInfo()
        {
        }

        public ParameterInfo(string name, ParameterDirection direction, System.Data.DbType type)
        {
            Name = name;
            Direction = direction;
            Type = type;
        }
        public ParameterInfo(string name, string defaultValue)
            : this(name, ParameterDirection.Input, DbType.AnsiString)
        {
            DefaultValue = defaultValue;
        }

        #region Properties
        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }


        public string AttributeName
        {
            get { return _attributeName; }
            set { _attributeName = value; }
        }
        public string DefaultValue
        {
            get { return _defaultValue; }
            private set { _defaultValue = value; }
        }
        public ParameterDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }
        public DbType? Type
        {
            get { return _type; }
            set { _type = value; }
        }

        #endregion

        #region Implementation of IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads until Read returns false, not only to the end of this element. On each
        /// queryParameterInfo element it copies whichever attributes are present, and absent ones
        /// keep their current values. The direction and type text must be exact enum member names,
        /// or Enum.Parse throws.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case ("queryParameterInfo"):
                                if (reader.MoveToAttribute("name")) { Name = reader.ReadContentAsString(); }
                                if (reader.MoveToAttribute("attributeName")) { AttributeName = reader.ReadContentAsString(); }
                                if (reader.MoveToAttribute("direction")) { string dir = reader.ReadContentAsString(); Direction = (ParameterDirection)System.Enum.Parse(typeof(ParameterDirection), dir); }
                                if (reader.MoveToAttribute("type")) { string type = reader.ReadContentAsString(); Type = (DbType)System.Enum.Parse(typeof(DbType), type); }
                                if (reader.MoveToAttribute("defaultValue")) { string defaultValue = reader.ReadContentAsString(); DefaultValue = defaultValue; }
                                break;
                        }

                        break;
                    case XmlNodeType.Text:
                        break;
                    case XmlNodeType.XmlDeclaration:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        // Any other node kind, such as a comment, only logs a warning and reading
                        // goes on.
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("queryParameterInfo");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("attributeName", AttributeName);
            writer.WriteAttributeString("direction", System.Enum.GetName(typeof(ParameterDirection), Direction));
            // Without a type the attribute is left out, so a later ReadXml keeps Type null.
            if (Type.HasValue)
            {
                writer.WriteAttributeString("type", System.Enum.GetName(typeof(DbType), Type));
            }
            // WriteAttributeString writes an empty attribute for a null value, so a null
            // DefaultValue or AttributeName comes back from ReadXml as an empty string.
            writer.WriteAttributeString("defaultValue", DefaultValue);
            writer.WriteEndElement();
        }
        #endregion
    }
}
