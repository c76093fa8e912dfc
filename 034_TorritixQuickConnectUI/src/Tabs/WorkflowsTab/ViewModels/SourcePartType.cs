namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels {
    /// <summary>
    /// An enumeration of the possible types of a synchoronization
    /// workflow source part.
    /// </summary>
    public enum SourcePartType {
        /// <summary>
        /// A part that specifies syncing an attribute value of a source object.
        /// </summary>
        AttributeValue,

        /// <summary>
        /// A part that specifies syncing the the output value of a rule.
        /// </summary>
        Rule,

        /// <summary>
        /// A part that specifies syncing the output value of a JScript snippet.
        /// </summary>
        Script,

        /// <summary>
        /// A part that specifies syncing a string value.
        /// </summary>
        StringValue,

        /// <summary>
        /// A part that specifies syncing a <see cref="NullValue"/>, which is the empty string
        /// when used with "set attribute" or a DNs syntax attribute, as a null-valued attribute
        /// when used with "add attribute value", and as null element (i.e., an empty ldap element
        /// field) when used with an ldap align criteria.
        /// </summary>
        NullValue,

        /// <summary>
        /// A part that specifies syncing value of a source parent object.
        /// </summary>
        ParentObject,

        /// <summary>
        /// A part that specifies syncing the value of an ateribute of a source referenced object.
        /// </summary>
        AttributeOfReferencedObject,

        /// <summary>
        /// A part that specifies syncing the calue of an attribute of a source parent object.
        /// </summary>
        AttributeOfParentObject,

        /// <summary>
        /// A part that specifies syncing the output of an extension.
        /// </summary>
        Extension
    }
}
