/*
 * Base type for a stored query. It holds the query text, the CommandType it runs with, its
 * QueryType and a map of ParameterInfo keyed by name. It serializes all of this as a
 * queryContainer element with queryParameterInfo children. Subclasses use the protected setters
 * and may override ReadXml and WriteXml. Equality and hashing use the query text and the two types
 * but not the parameters.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using NLog;

namespace JalneBex.ConnectorModel.QueryContainers
{
    public abstract class QueryContainer : IXmlSerializable
    {
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();

        private string _query;
        private CommandType _commandType;
        private QueryType _queryType;
        /// <summary>
        /// ReadXml keys each entry by ParameterInfo.Name.
        /// </summary>
        private IDictionary<string, ParameterInfo> _parameterInfos;


        public string Query
        {
            get { return _query; }
            protected set { _query = value; }
        }

        public CommandType CommandType
        {
            get { return _commandType; }
            protected set { _commandType = value; }
        }

        public QueryType QueryType
        {
            get { return _queryType; }
            protected set { _queryType = value; }
        }

        public IDictionary<string, ParameterInfo> ParameterInfos
        {
            get { return _parameterInfos; }
            set { _parameterInfos = value; }
        }

        protected QueryContainer(string query, CommandType commandType, QueryType queryType)
        {
            Query = query;
            CommandType = commandType;
            QueryType = queryType;
            // Only this constructor creates the map. The parameterless one leaves ParameterInfos
            // null until ReadXml finds parameters or a caller sets it, which is why WriteXml
            // checks for null.
            ParameterInfos = new Dictionary<string, ParameterInfo>();
        }

        protected QueryContainer()
        {
        }

        ///<summary>
        ///Indicates whether the current object is equal to another object of the same type.
        ///</summary>
        ///
        ///<returns>
        ///true if the current object is equal to the <paramref name="obj"></paramref> parameter; otherwise, false.
        ///</returns>
        ///
        ///<param name="obj">An object to compare with this object.</param>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;

            var other = obj as QueryContainer;
            if (other != null)
            {
                // Parameters are not compared, so two containers with the same text and types are
                // equal even when their maps differ. Because of the as-cast, instances of
                // different subclasses can be equal.
                return other.Query == Query && other.QueryType == QueryType && other.CommandType == CommandType;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Uses only the query text, which equal containers always share, so the hash agrees
            // with Equals. A null query hashes to 0.
            return Query == null ? 0 : Query.GetHashCode();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Scans to the end of the reader and takes the attributes present on the queryContainer
        /// element. MoveToElement then returns from the last attribute to the element so that
        /// ReadToDescendant can step into its children.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case ("queryContainer"):
                                if (reader.MoveToAttribute("query")) { Query = reader.ReadContentAsString(); }
                                if (reader.MoveToAttribute("commandType")) { string commandType = reader.ReadContentAsString(); CommandType = (CommandType)System.Enum.Parse(typeof(CommandType), commandType); }
                                if (reader.MoveToAttribute("queryType")) { string queryType = reader.ReadContentAsString(); QueryType = (QueryType)System.Enum.Parse(typeof(QueryType), queryType); }

                                reader.MoveToElement();
                                // The map is replaced only when at least one parameter child
                                // exists, and otherwise the existing map is kept. The loop runs
                                // while the reader sits on a queryParameterInfo start element, so
                                // it stops at the first other node.
                                if (reader.ReadToDescendant("queryParameterInfo"))
                                {
                                    ParameterInfos = new Dictionary<string, ParameterInfo>();
                                    while (reader.IsStartElement("queryParameterInfo"))
                                    {
                                        ParameterInfo paramInfo = XmlTools1.CreateFromReader<ParameterInfo>(reader);
                                        // A repeated parameter name makes Dictionary.Add throw
                                        // ArgumentException.
                                        ParameterInfos.Add(paramInfo.Name, paramInfo);
                                    }
                                }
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
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("queryContainer");

            writer.WriteAttributeString("query", Query);
            writer.WriteAttributeString("commandType", System.Enum.GetName(typeof(CommandType), CommandType));
            writer.WriteAttributeString("queryType", System.Enum.GetName(typeof(QueryType), QueryType));


            // Nothing is written for a null or empty map, so reading the result back leaves
            // ParameterInfos as it was.
            if (ParameterInfos != null && ParameterInfos.Count > 0)
            {
                foreach (ParameterInfo info in ParameterInfos.Values)
                {
                    // Each parameter writes its own queryParameterInfo element nested inside
                    // queryContainer, which is the layout ReadXml looks for with ReadToDescendant.
                    info.WriteXml(writer);
                }
            }

            writer.WriteEndElement();
        }
    }
}
