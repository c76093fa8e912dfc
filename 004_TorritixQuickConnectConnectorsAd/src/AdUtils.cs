/*
 * Shared helpers for the AD connector. They read property values from ADSI search results and
 * directory entries, turning missing values into empty sequences, null or an exception depending
 * on the caller's needs. Catch wraps a sequence so that chosen exception types end the enumeration
 * early instead of propagating. TryExecute turns any failure into default(T) after reporting it.
 * BuildDomainDn turns a dotted DNS domain name into a DN of dc components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies;
using Torritix.QuickConnect.Connectors.ArsConnector;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;

namespace Torritix.QuickConnect.Connectors.AdConnector
{
    internal static class AdUtils
    {
        public static IEnumerable<object> GetSearchResultValues(IAdsiSearchResult res, string propertyName, bool mustExist = false)
        {
            // A missing property or an empty value collection yields this empty sequence unless
            // mustExist is set.
            IEnumerable<object> result = new object[0];

            var collection = res.GetPropertyValues(propertyName);

            if (collection == null || collection.Count < 1)
            {
                if (mustExist)
                {
                    throw new ApplicationException(string.Format("required property {0} not found", propertyName));
                }
            }
            else
            {
                result = collection.Cast<object>();
            }
            return result;
        }

        /// <summary>
        /// Returns null when the property has no values and mustExist is false.
        /// </summary>
        public static object GetFirstSearchResultValue(IAdsiSearchResult res, string propertyName, bool mustExist = false)
        {
            return GetSearchResultValues(res, propertyName, mustExist).FirstOrDefault();
        }

        public static IEnumerable<T> GetSearchResultValues<T>(IAdsiSearchResult res, string propertyName, bool mustExist = false)
        {
            return GetSearchResultValues(res, propertyName, mustExist).Cast<T>();
        }

        public static T GetFirstSearchResultValue<T>(IAdsiSearchResult res, string propertyName, bool mustExist = false)
        {
            return (T)GetFirstSearchResultValue(res, propertyName, mustExist);
        }
        public static T[] ReadAttributeValues<T>(BindingInfo bindingInfo, string dn, string propertyName)
        {
            // An empty DN returns null before the argument checks, so a null bindingInfo is not
            // reported in that case.
            if (String.IsNullOrEmpty(dn))
                return null;

            if (bindingInfo == null) throw new ArgumentNullException("bindingInfo");
            if (propertyName == null) throw new ArgumentNullException("propertyName");

            using (var providerEntry = NativeOperations.Current.CreateAdsiProviderEntry(bindingInfo, dn))
            {
                T[] result = null;
                // Only the requested property is loaded into the entry's cache. The result stays
                // null if the property is still absent afterwards, which is different from an
                // empty array.
                providerEntry.RefreshCache(new[] {propertyName});
                if (providerEntry.ContainsProperty(propertyName)) 
                    result = providerEntry.GetPropertyValue(propertyName).Cast<T>().ToArray();
                return result;
            }
        }

        /// <summary>
        /// Because this is an iterator, the null check on exceptionFilter and all other work are
        /// deferred until the first MoveNext. A null source gives an empty sequence.
        /// </summary>
        public static IEnumerable<T> Catch<T, ExceptionT>(this IEnumerable<T> src, Func<ExceptionT, bool> exceptionFilter) where ExceptionT : Exception
        {
            if (exceptionFilter == null) throw new ArgumentNullException("exceptionFilter");

            if (src == null) yield break;

            #region wrapped moveNext
            // When the filter accepts the exception, MoveNext reports false, so enumeration ends
            // quietly and items already yielded are kept.
            bool wrapMoveNext(System.Collections.Generic.IEnumerator<T> enumarator)
            {
                try
                {
                    return enumarator.MoveNext();
                }
                catch (ExceptionT ex)
                {
                    if (exceptionFilter(ex))
                        return false;
                    throw;
                }
            }
            #endregion

            #region wrapped src.GetEnumarator
            // Returns null when the filter accepts an exception from GetEnumerator; the caller
            // treats null as an empty sequence.
            IEnumerator<T> wrapGetEnumarator()
            {
                try
                {
                    return src.GetEnumerator();
                }
                catch (ExceptionT ex)
                {
                    if (exceptionFilter(ex))
                        return null;
                    throw;
                }
            }
            #endregion

            // The using block disposes the source enumerator however the loop ends; a null
            // enumerator is allowed by the using statement.
            using (var enumarator = wrapGetEnumarator())
            {
                if (enumarator == null) yield break;

                while (wrapMoveNext(enumarator))
                    yield return enumarator.Current;

            }
        }

        /// <summary>
        /// Returns func's result, or default(T) after handing a thrown exception to failAction.
        /// </summary>
        public static T TryExecute<T>(Func<T> func, Action<Exception> failAction)
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                failAction(ex);
                return default(T);
            }
        }

        /// <summary>
        /// Each dot-separated label becomes one dc RDN built by AdParser.BuildRdnS, and the RDNs
        /// are joined with commas in their original order. A three-label name therefore gives three
        /// dc components, most specific first.
        /// </summary>
        public static string BuildDomainDn(string domainDnsName)
        {
            const string pathSeparator = ",";
            var domainPath = domainDnsName.Split('.');
            var dmnNames = domainPath.Select(domn => AdParser.BuildRdnS("dc", domn)).ToArray();
            return String.Join(pathSeparator, dmnNames);
        }
    }
}
