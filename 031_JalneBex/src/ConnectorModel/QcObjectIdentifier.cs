/*
 * Turns an identifying attribute collection into a Guid. When the collection holds exactly one
 * single-valued attribute whose GuidValue is non-empty, that Guid is used directly. Otherwise the
 * collection's XML is lowercased and MD5-hashed. ToString and AsAnchor share this choice, so each
 * shows the same identity as text or as a Guid.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace JalneBex.ConnectorModel
{
    [Serializable]
    public class QcObjectIdentifier : QcAttributeCollection
    {
        public QcObjectIdentifier()
        {
        }

        public override string ToString()
        {
            Guid guidValue;
            if (IsGuid(out guidValue))
            {
                return guidValue.ToString();
            }
            else
            {
                // BitConverter.ToString formats the 16 hash bytes as dash-separated hex pairs, for
                // example "0A-1B-…".
                return BitConverter.ToString(ComputeMD5Hash());
            }
        }

        public Guid AsAnchor()
        {
            Guid guidValue;
            if (!IsGuid(out guidValue))
            {
                // An MD5 digest is exactly 16 bytes, which is the size the Guid constructor
                // requires.
                guidValue = new Guid(ComputeMD5Hash());
            }
            return guidValue;
        }

        protected override void WriteXml(XmlWriter writer, bool in4xFormat)
        {
            writer.WriteStartElement("qcObjectIdentifier");
            base.WriteXml(writer, in4xFormat);
            writer.WriteEndElement();
        }

        private bool IsGuid(out Guid guidValue)
        {
            if (Count == 1)
            {
                QcAttribute attr = this.First();
                if (attr.Count == 1)
                {
                    guidValue = attr.GuidValue;
                    // An empty Guid counts as no Guid, so such an identifier falls back to the
                    // hash.
                    return guidValue != Guid.Empty;
                }
            }

            guidValue = Guid.Empty;
            return false;
        }

        private byte[] ComputeMD5Hash()
        {
            MD5 md5 = MD5.Create();
            // The XML passed in is wrapped in a qcObjectIdentifier element and lowercased, so
            // identifiers that differ only in letter case produce the same hash.
            return md5.ComputeHash(Encoding.Default.GetBytes(this.GetXmlRepresentation((wr, id) => id.WriteXml(wr, true)).ToLower()));
        }
    }
}
