/*
 * Produces read-only schemas from an XML string or from class definitions, and turns a schema back
 * into editable definitions. Each CreateSchema overload ends by calling MakeReadOnly, so any
 * schema it returns can no longer gain classes or attributes.
 */
using System;
using System.Collections.Generic;


using JalneBex.Common.Collections;
using JalneBex.ConnectorModel;
using System.Collections.ObjectModel;

namespace JalneBex.Common.Schema
{
    public static class SchemaBuilder
    {
        public static Schema CreateSchema(string xmlRepresentation)
        {
            Schema schema = XmlTools.CreateFromXmlString<Schema>(xmlRepresentation);
            schema.MakeReadOnly();
            return schema;
        }


        /// <summary>
        /// Each definition becomes a ClassSchema that copies its attributes; a repeated class name
        /// throws ArgumentException before the schema is locked.
        /// </summary>
        public static Schema CreateSchema(IEnumerable<ClassSchemaDefinition> classes)
        {
            Schema schema = new Schema();

            foreach (ClassSchemaDefinition definition in classes)
            {
                schema.AddClass(new ClassSchema(definition));
            }

            schema.MakeReadOnly();

            return schema;
        }

        /// <summary>
        /// Builds the schema from class definitions whose attributes come separately, keyed by
        /// class name; a class with no entry keeps the attributes it has.
        /// </summary>
        public static Schema CreateSchema(IEnumerable<ClassSchemaDefinition> classes,
                                          IDictionary<string, IEnumerable<AttributeSchemaDefinition>> attributes)
        {
            // Mutates the caller's definitions: matching attributes are appended after any already
            // present. The lookup uses the dictionary's own comparer, so a case-sensitive
            // dictionary keyed "user" misses a class named "User".
            foreach (ClassSchemaDefinition definition in classes)
            {
                IEnumerable<AttributeSchemaDefinition> classAttributes;
                if (attributes.TryGetValue(definition.Name, out classAttributes))
                {
                    foreach (AttributeSchemaDefinition attribute in classAttributes)
                        definition.Attributes.Add(attribute);
                }
            }
            // The classes sequence is enumerated a second time here, so it must yield the same
            // definition objects again or the appended attributes are lost.
            return CreateSchema(classes);
        }

        public static KeyedCollection<string, ClassSchemaDefinition> CreateSchemaDefinition(Schema schema)
        {
            // Definitions are keyed by Name without regard to case, matching the schema
            // collections. The copies are separate objects and stay editable even though the
            // schema is read-only.
            var classSchemaDefinitionCollection =
                new SimpleKeyedCollection<string, ClassSchemaDefinition>( value => value.Name, StringComparer.OrdinalIgnoreCase);
            
            ClassSchemaDefinition classSchemaDefinition;
            AttributeSchemaDefinition attributeDefinition;
            foreach (ClassSchema theClass in schema.AllClasses)
            {
                classSchemaDefinition = new ClassSchemaDefinition(theClass.Attributes.Count);
                classSchemaDefinition.DisplayName = theClass.DisplayName;
                classSchemaDefinition.Name = theClass.Name;
                foreach (AttributeSchema attribute in theClass.Attributes)
                {
                    attributeDefinition = new AttributeSchemaDefinition();
                    attributeDefinition.DisplayName = attribute.DisplayName;
                    attributeDefinition.IsSingleValued = attribute.IsSingleValued;
                    attributeDefinition.Name = attribute.Name;
                    attributeDefinition.Type = attribute.Type;
                    classSchemaDefinition.Attributes.Add(attributeDefinition);
                }
                classSchemaDefinitionCollection.Add(classSchemaDefinition);
            }
            return classSchemaDefinitionCollection;
        }
    }
}
