/*
 * Provides a display specifier strategy that ignores the binding information and answers every
 * call with the same shared, empty dictionary.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;

namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    public class EmptyDisplaySpecifiersStrategy : DisplaySpecifiersStrategy
    {
        //just empty(inited to capacity=0) readonly dictionary
        private static readonly Dictionary<string, ClassDisplaySpecifiers> emptyDictionary
            = new Dictionary<string, ClassDisplaySpecifiers>(0);
        public override Dictionary<string, ClassDisplaySpecifiers> GetDisplaySpecifiers(BindingInfo bindingInfo)
        {
            // Every caller gets this one instance, so entries added to it by any caller would
            // appear in all later results.
            return emptyDictionary;
        }
    }
}
