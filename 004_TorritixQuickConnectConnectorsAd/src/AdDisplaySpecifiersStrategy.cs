/*
 * Reads the display specifiers stored under the current UI locale's container in the configuration
 * naming context and turns each into a ClassDisplaySpecifiers keyed by class name. The single
 * public method binds, searches one level below that container, and parses each result on its own.
 * A COM failure on one entry skips only that entry, and a COM failure during binding or search
 * ends the search. Either way the entries collected so far are returned.
 */
namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.Connectors.AdConnectorBase;
    using NLog;

    /// <summary>
    /// Active Directory implementation for DisplaySpecifierStrategy
    /// </summary>
    public class AdDisplaySpecifiersStrategy : DisplaySpecifiersStrategy
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets display specifiers
        /// </summary>
        /// <param name="bindingInfo">
        /// bind information about the forest\domain to read from
        /// </param>
        /// <returns>
        /// Dictionaries of display specifiers
        /// </returns>
        public override Dictionary<string, ClassDisplaySpecifiers> GetDisplaySpecifiers(BindingInfo bindingInfo)
        {
            // Class names are matched case-insensitively, so callers can look up a class without
            // knowing the exact casing.
            var result = new Dictionary<string, ClassDisplaySpecifiers>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // Getting specifiers from AD
                string configContainerDn;
                configContainerDn = Utils.GetConfigurationNamingContext(bindingInfo);

                // The locale container is named by the LCID in lowercase hex. For example, LCID
                // 1033 becomes "409", giving "cn=409, cn=displaySpecifiers,<config DN>".
                var localeString = Thread.CurrentThread.CurrentUICulture.LCID.ToString("x");

                var dsSearchContext = string.Format("cn={0}, cn=displaySpecifiers,{1}", localeString, configContainerDn);
                using (var displaySpecifiersEntry = AdsiUtility.CreateDirectoryEntry(bindingInfo, dsSearchContext))
                using (
                    var searcher = AdsiUtility.CreateDirectorySearcher(
                        displaySpecifiersEntry,
                        "objectClass=displaySpecifier",
                        new[] { "classDisplayName", "cn", "attributeDisplayNames" },
                        SearchScope.OneLevel))
                using (var searchResults = searcher.FindAll())
                {
                    // The try sits inside the loop so that one unreadable result does not abort
                    // the rest.
                    foreach (SearchResult searchResult in searchResults)
                    {
                        try
                        {
                            // Getting class name removing language extension
                            string className = AdsiUtility.GetValueForSearchResultProperty(searchResult, "cn") as string;

                            // Removes the last eight characters, the length of "-Display",
                            // whatever they are. For example, "user-Display" has length 12, so
                            // sublen is 4 and the name becomes "user". A name of eight characters
                            // or fewer is kept whole.
                            int sublen = className.Length - "-Display".Length;
                            className = sublen > 0 ? className.Substring(0, sublen) : className;

                            string displayName = AdsiUtility.GetValueForSearchResultProperty(
                                searchResult,
                                "classDisplayName") as
                                                 string;
                            var attributeDisplayNames = Utils.ConvertFromStringArrayOrSingleStringToIList(
                                AdsiUtility.GetValueForSearchResultProperty(searchResult, "attributeDisplayNames"));

                            // The dictionary is pre-sized with one slot per attribute value read.
                            var classDisplaySpecifiers = new ClassDisplaySpecifiers(attributeDisplayNames.Count);
                            classDisplaySpecifiers.name = className;
                            classDisplaySpecifiers.displayName = displayName;

                            foreach (var item in attributeDisplayNames)
                            {
                                // Each value has the form "attributeName,Display Name". The part
                                // before the first comma becomes the key and the second part
                                // becomes the display text.
                                var splitItem = item.Split(',');
                                // If an attribute name repeats, the first occurrence wins and
                                // later ones are ignored.
                                if (!classDisplaySpecifiers.propertySpecifiers.ContainsKey(splitItem[0]))
                                {
                                    classDisplaySpecifiers.propertySpecifiers.Add(splitItem[0], splitItem[1]);
                                }
                            }

                            result.Add(className, classDisplaySpecifiers);
                        }
                        catch (COMException ex)
                        {
                            log.DebugException(string.Empty, ex);
                        }
                    }
                }
            }
            catch (COMException ex)
            {
                // This catch also covers a failure of GetConfigurationNamingContext, in which case
                // an empty dictionary is returned.
                log.Debug(ex);
            }

            return result;
        }
    }
}
