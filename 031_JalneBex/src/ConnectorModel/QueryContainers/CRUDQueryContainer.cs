/*
 * Adds an absent-values setting to a query container and gives the derived containers one XML
 * shape. That shape is a queryContainer element whose attributes carry the query text, command
 * type, query type and absent-values setting, with one queryParameterInfo child per parameter.
 * WriteXml emits this shape and ReadXml rebuilds the properties from it, reading each parameter
 * through XmlTools.CreateFromReader, so the two methods must change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace JalneBex.ConnectorModel.QueryContainers
{
    using JalneBex.Common;

    public abstract class CRUDQueryContainer : QueryContainer
    {
        #region Characteristics

        public AbsentValuesSource AbsentValuesSource { get; private set; }

        #endregion


        #region Constructors

        protected CRUDQueryContainer (string query, CommandType commandType, QueryType queryType, AbsentValuesSource absentValuesSource)
            : base (query, commandType, queryType)
        {
            this.AbsentValuesSource = absentValuesSource;
        }

        /// <summary>
        /// For deserialization only!
        /// </summary>
        protected CRUDQueryContainer ()
        {
        }

        #endregion


        #region Serialization

        public override void ReadXml (XmlReader reader)
        {
            // Scans every node of the input, but only a queryContainer element is interpreted. A
            // missing or differently named root leaves all properties at their constructor values.
            while (reader.Read ())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "queryContainer":
                                // Each attribute is optional and an absent one keeps the current
                                // value. A name that is not a member of its enum makes Enum.Parse
                                // throw.
                                if (reader.MoveToAttribute ("query"))
                                {
                                    this.Query = reader.ReadContentAsString ();
                                }

                                if (reader.MoveToAttribute ("commandType"))
                                {
                                    string commandTypeString = reader.ReadContentAsString ();
                                    CommandType = (CommandType) Enum.Parse (typeof (CommandType), commandTypeString);
                                }

                                if (reader.MoveToAttribute ("queryType"))
                                {
                                    string queryTypeString = reader.ReadContentAsString ();
                                    QueryType = (QueryType) Enum.Parse (typeof (QueryType), queryTypeString);
                                }

                                if (reader.MoveToAttribute ("absentValuesSource"))
                                {
                                    string absentValuesSourceString = reader.ReadContentAsString ();
                                    this.AbsentValuesSource = (AbsentValuesSource) Enum.Parse (typeof(AbsentValuesSource), absentValuesSourceString);
                                }

                                // Returns from the attribute nodes to the element, so the
                                // descendant search starts at queryContainer.
                                reader.MoveToElement ();

                                // ParameterInfos is replaced only when at least one parameter
                                // element exists; otherwise the earlier dictionary stays.
                                if (reader.ReadToDescendant ("queryParameterInfo"))
                                {
                                    this.ParameterInfos = new Dictionary<string, ParameterInfo>();

                                    // CreateFromReader steps past each parameter's end tag, so the
                                    // loop runs while the next node is another queryParameterInfo
                                    // start tag. A repeated Name makes Dictionary.Add throw.
                                    while (reader.IsStartElement("queryParameterInfo"))
                                    {
                                        var currentParamInfo = XmlTools.CreateFromReader<ParameterInfo> (reader);
                                        ParameterInfos.Add (currentParamInfo.Name, currentParamInfo);
                                    }
                                }

                                break;
                        }

                        break;

                        case XmlNodeType.XmlDeclaration:
                        case XmlNodeType.Text:
                        case XmlNodeType.EndElement:
                        
                        break;

                        default:
                        // Any other node kind, such as a comment, or whitespace when the reader
                        // keeps it, is logged and skipped instead of stopping the read.
                        log.Warn ("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        public override void WriteXml (XmlWriter writer)
        {
            writer.WriteStartElement ("queryContainer");
            writer.WriteAttributeString ("query", Query);
            writer.WriteAttributeString ("commandType", Enum.GetName (typeof (CommandType), CommandType));
            writer.WriteAttributeString ("queryType", Enum.GetName(typeof(QueryType), QueryType));
            writer.WriteAttributeString ("absentValuesSource", Enum.GetName(typeof(AbsentValuesSource), AbsentValuesSource));

            // Parameters are written as children of queryContainer, which is where ReadXml looks
            // for them with ReadToDescendant.
            if (this.ParameterInfos != null && this.ParameterInfos.Count > 0)
            {
                foreach (var parameterInfo in ParameterInfos.Values)
                {
                    parameterInfo.WriteXml(writer);
                }
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
