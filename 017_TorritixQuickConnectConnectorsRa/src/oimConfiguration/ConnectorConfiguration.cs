/*
 * Holds the connector's settings as an XML-serializable object rooted at RalveLiaConfiguration;
 * ToXml and FromXml convert through one shared XmlSerializer. The Get methods turn the serialized
 * arrays into lookup collections on demand, building each one on the first call and caching it in
 * a private field. Several XML element names differ from their property names, so the element
 * names, not the property names, fix the stored format.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration
{
    [Serializable]
    [XmlRoot("RalveLiaConfiguration")]
    public class ConnectorConfiguration
    {
        /// <summary>
        /// Created once and reused by ToXml and FromXml, so the serializer's type mapping is built
        /// only once.
        /// </summary>
        static XmlSerializer _serializer = new XmlSerializer(typeof(ConnectorConfiguration));
        /// <summary>
        /// These caches are private, so XmlSerializer neither writes nor reads them; only the Get
        /// methods fill them, from the public arrays.
        /// </summary>
        private ChildRelationCollection _childRelations;
        private CustomNamespaceCollection _namespaces;
        private PwdAttrDefCollection _pwdAttributes;

        [XmlElement("SchemeVersion")]
        public long SchemeVersion { get; set; }

        /// <summary>
        /// Stored under the element PathToFenveRioManagerDlls, so renaming the element would stop
        /// existing files from supplying this path.
        /// </summary>
        [XmlElement("PathToFenveRioManagerDlls")]
        public string OimBinariesPath { get; set; }

        [XmlElement("ExcludeDeletedObjects")]
        public bool FilterDeletedObjects { get; set; }

        [XmlElement("ReadFullSync")]
        public bool DefaultFullSync { get; set; }

        [XmlElement("CreateFullSync")]
        public bool CreateFullSync { get; set; }

        [XmlElement("ModifyFullSync")]
        public bool ModifyFullSync { get; set; }

        [XmlElement("MoveFullSync")]
        public bool MoveFullSync { get; set; }

        [XmlElement("DeleteFullSync")]
        public bool DeleteFullSync { get; set; }

        [XmlElement("ObjRefFullSync")]
        public bool ObjRefFullSync { get; set; }

        [XmlElement("SyncStatusFullSync")]
        public bool SyncStatusFullSync { get; set; }

        [XmlArray("CustomNamespaces")]
        [XmlArrayItem("CustomNamespace")]
        public CustomNamespace[] Namespaces { get; set; }

        [XmlArray("ChildRelations")]
        [XmlArrayItem("ChildRelation")]
        public ChildRelation[] ChildRelations { get; set; }

        /// <summary>
        /// The element names are spelled HiddenContianers and HiddenContianer in stored XML and
        /// must stay that way for existing files to load.
        /// </summary>
        [XmlArray("HiddenContianers")]
        [XmlArrayItem("HiddenContianer")]
        public string[] HiddenObjects { get; set; }

        [XmlElement("PasswordAttributes")]
        public XmlPwdAttributeDefCollection PwdAttributes { get; set; }

        /// <summary>
        /// Built on the first call and then cached, so later assignments to ChildRelations are not
        /// seen; a duplicate object class in the array makes that first call throw.
        /// </summary>
        public ChildRelationCollection GetChildRelations()
        {
            if (_childRelations == null)
            {
                if (ChildRelations == null) { _childRelations = new ChildRelationCollection(); }
                else { _childRelations = new ChildRelationCollection(ChildRelations); }
            }
            
            return _childRelations;
        }

        public CustomNamespaceCollection GetNamespaces()
        {
            if (_namespaces == null)
            {
                if (Namespaces == null) { _namespaces = new CustomNamespaceCollection(); }
                else { _namespaces = new CustomNamespaceCollection(Namespaces); }
            }

            return _namespaces;
        }

        /// <summary>
        /// A null result from FromXmlObject is replaced with an empty collection, so callers always
        /// get a usable object.
        /// </summary>
        public PwdAttrDefCollection GetPasswordAttributes()
        {
            if (_pwdAttributes == null)
            {
                _pwdAttributes = PwdAttrDefCollection.FromXmlObject(PwdAttributes);
                if (_pwdAttributes == null) { _pwdAttributes = new PwdAttrDefCollection(); }
            }

            return _pwdAttributes;
        }

        public string ToXml()
        {
            var sb = new StringBuilder();
            var settings = new System.Xml.XmlWriterSettings { Indent = true };
            using (var writer = System.Xml.XmlWriter.Create(sb, settings))
            {
                _serializer.Serialize(writer, this);
                writer.Flush();
            }

            return sb.ToString();
        }

        public static ConnectorConfiguration FromXml(string xml)
        {
            using (var sr = new System.IO.StringReader(xml))
            {
                // DTDs in the input are skipped and no resolver is set, so no external entity or
                // schema is fetched while reading.
                var readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null };
                using (var reader = System.Xml.XmlReader.Create(sr, readerSettings))
                {
                    // Malformed XML or a root element other than RalveLiaConfiguration makes
                    // Deserialize throw InvalidOperationException instead of returning null.
                    return _serializer.Deserialize(reader) as ConnectorConfiguration;
                }
            }
        }
    }
}
