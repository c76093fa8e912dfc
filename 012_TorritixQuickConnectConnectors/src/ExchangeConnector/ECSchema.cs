using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.Connectors.ExchangeConnector.Exchange2010;


namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    static partial class ECSchema
    {
        /// <summary>
        /// Nothing shown assigns this field. Every lookup dereferences it and throws while it is
        /// still null.
        /// </summary>
        private static List<SchemaClass> classes;
        public static List<SchemaClass> Classes
        {
            get
            {
                return classes;
            }
        }

        public static ExchangeBase GetSupportClass(string className, ExchangeVersion version)
        {
            // Class names match ignoring case through ToLower, but the version must match exactly.
            // A null className throws here, and so does a list entry whose Name is null.
            if (classes.Any(x => x.Name.ToLower() == className.ToLower() && x.Version == version))
            {
                // When several entries share a name and version, the first one in list order wins.
                return classes.Where(x => x.Name.ToLower() == className.ToLower() && x.Version == version).ToList()[0].Provider;
            }
            else
            {
                return null;
            }
        }
        public static SchemaClass GetSchemaClass(ExchangeBase exClass)
        {
            // Providers are compared with ==, so unless ExchangeBase overloads it this is
            // reference identity. A null provider finds no entry unless some entry holds a null
            // Provider.
            if (classes.Any(x => x.Provider == exClass))
            {
                return classes.Where(x => x.Provider == exClass).ToList()[0];
            }
            else
            {
                return null;
            }
        }
        

        public static IEnumerable<SchemaClass> GetClasses(ExchangeVersion version)
        {
            return from x in classes where x.Version == version select x;
        }

        public static IEnumerable<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition> GetAttributesDefinition(ExchangeVersion version, string className)
        {
            // Each matching entry adds one Definition, so a duplicate name and version gives
            // several.
            return from x in classes
                   where x.Version == version && x.Name.ToLower() == className.ToLower()
                   select x.Definition;
        }

        public static SchemaClass GetSchemaClass(string className, ExchangeVersion version)
        {
            // An unknown name or version gives a null provider, which then yields a null result.
            return GetSchemaClass(GetSupportClass(className, version));
        }
        
        public static OperationType Get()
        {
            return OperationType.Get;
        }
        public static OperationType Set()
        {
            return OperationType.Set;
        }
        public static OperationType Create()
        {
            return OperationType.Create;
        }
        public static OperationDelegate[] Supp(params OperationDelegate[] operations)
        {
            return operations;
        }

        public static string[] Ref(params string[] types)
        {
            return types;
        }
        public static List<string> Activity(params string[] types)
        {
            return types.ToList();
        }
    }
}
