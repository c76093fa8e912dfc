/*
 * Looks up schema classes in the shared class list, which every method here reads. A class can be
 * found by its name and Exchange version, or by its provider object. The name-and-version lookup
 * feeds the provider lookup, so both paths end at the same entry. The small helpers at the end
 * return the operation values or their own arguments unchanged, as arrays or a list.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;


namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    static partial class ECSchema
    {
        /// <summary>
        /// Filled once by the static constructor (ECSchema.Classes.cs); every lookup reads it.
        /// </summary>
        private static List<SchemaClass> classes;
        public static List<SchemaClass> Classes
        {
            get
            {
                return classes;
            }
        }

        /// <summary>
        /// Names are compared lower-cased, so "Mailbox" and "mailbox" match. If several entries
        /// match, the first in list order wins. A null className throws once any entry is tested.
        /// </summary>
        public static ExchangeBase GetSupportClass(string className, ExchangeVersion version)
        {
            if (classes.Any(x => x.Name.ToLower() == className.ToLower() && x.Version == version))
            {
                return classes.Where(x => x.Name.ToLower() == className.ToLower() && x.Version == version).ToList()[0].Provider;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Providers are compared with ==. The first entry holding exClass is returned.
        /// </summary>
        public static SchemaClass GetSchemaClass(ExchangeBase exClass)
        {
            if (classes.Any(x => x.Provider == exClass))
            {
                return classes.Where(x => x.Provider == exClass).ToList()[0];
            }
            else
            {
                return null;
            }
        }
        

        public static IEnumerable<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition> GetAttributesDefinition(ExchangeVersion version, string className)
        {
            // The attribute definitions of every class of this name and version (ECSchema.ObjectKinds.cs).
            return GetAttributeDefinitions(version, className);
        }

        public static SchemaClass GetSchemaClass(string className, ExchangeVersion version)
        {
            // If no class matches, null is passed on, and the first entry whose Provider is null
            // is returned, or null if there is none.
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
        /// <summary>
        /// Returns the given delegates as they were passed, in the same order.
        /// </summary>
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
