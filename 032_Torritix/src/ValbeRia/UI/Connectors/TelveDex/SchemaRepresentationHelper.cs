/*
 * Builds the text shown for a schema attribute or class. When a schema is given and its display
 * name differs from the technical name, the text is "DisplayName (name)". Otherwise it is just the
 * name.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex
{
    public static class SchemaRepresentationHelper
    {
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Attribute", Justification = "The naming of the parameters are compliant with the docs!")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "The design is intentional! the parameters may be null!")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "The naming of the parameters are compliant with the docs!")]
        public static string GetAttributeRepresentation(string attributeName, AttributeSchemaDefinition attributeSchema)
        {
            // The != test is an ordinal, case-sensitive string comparison. For example,
            // DisplayName "Name" with attributeName "name" still yields "Name (name)". A null
            // schema falls through to the bare name.
            if (attributeSchema != null && attributeSchema.DisplayName != attributeName)
            {
                // Example: DisplayName "Last Name" and attributeName "sn" give "Last Name (sn)".
                return string.Format("{0} ({1})", attributeSchema.DisplayName, attributeName);
            }
            else
            {
                return attributeName;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Object", Justification = "The naming of the parameters are compliant with the docs!")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "The design is intentional! the parameters may be null!")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "The naming of the parameters are compliant with the docs!")]
        public static string GetClassRepresentation(string className, ClassSchemaDefinition classSchema)
        {
            // Same rule as for attributes: a null classSchema, or a display name equal to
            // className under ordinal comparison, returns className unchanged.
            if (classSchema != null && classSchema.DisplayName != className)
            {
                // Example: DisplayName "User Account" and className "user" give "User Account
                // (user)".
                return string.Format("{0} ({1})", classSchema.DisplayName, className);
            }
            else
            {
                return className;
            }
        }
    }
}
