using System.Xml.Serialization;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration
{
    /// <summary>
    /// Defines an Object Type and the pasword attribute connected to it
    /// </summary>
    public class PwdAttrDef
    {
        /// <summary>
        /// Gets/sets the objectType
        /// </summary>
        [XmlAttribute("objectType")]
        public string ObjectType { get; set; }

        /// <summary>
        /// Gets/sets the attribute
        /// </summary>
        [XmlAttribute("attribute")]
        public string Attribute { get; set; }

        /// <summary>
        /// Checks if this object is non-empty.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Both fields must be non-null and non-empty; collections use this to decide which
            // definitions they keep.
            return !string.IsNullOrEmpty(ObjectType) && !string.IsNullOrEmpty(Attribute);
        }

        /// <summary>
        /// Returns a clone of this PwdDef
        /// </summary>
        /// <returns></returns>
        public PwdAttrDef Clone()
        {
            // Copies both strings into a new instance so edits to the clone leave the original
            // unchanged.
            return new PwdAttrDef
            {
                ObjectType = this.ObjectType,
                Attribute = this.Attribute
            };
        }

        /// <summary>
        /// Joins the two values with '!', e.g. ("user", "pwd") gives "user!pwd"; a '!' inside
        /// objectType makes keys ambiguous.
        /// </summary>
        public static string GetKey(string objectType, string attribute)
        {
            return string.Format("{0}!{1}", objectType, attribute);
        }
    }
}
