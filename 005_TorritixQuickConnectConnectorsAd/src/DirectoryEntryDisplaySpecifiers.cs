using System;
using System.Collections.Generic;

using Torritix.QuickConnect.AdsiHelpers;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    /// <summary>
    /// Metadata for AD class.
    /// </summary>
    public class ClassDisplaySpecifiers
    {
        #region Data

        /// <summary>
        /// Public mutable fields; both start empty rather than null.
        /// </summary>
        public string name = String.Empty;
        public string displayName = String.Empty;

        public readonly Dictionary<string, string> propertySpecifiers;

        #endregion
        #region Constructors

        public ClassDisplaySpecifiers() : this(0) { }
        public ClassDisplaySpecifiers(int capacity)
        {
            // Property names match case-insensitively.
            propertySpecifiers = new Dictionary<string, string>(capacity, StringComparer.OrdinalIgnoreCase);
        }

        #endregion
    } //class ClassDisplaySpecifiers

    /// <summary>
    /// Strategy of getting Display Specifiers for AD entries.
    /// </summary>
    public abstract class DisplaySpecifiersStrategy
    {
        /// <summary>
        /// Returns display metadata keyed by class name.
        /// </summary>
        public abstract Dictionary<string, ClassDisplaySpecifiers> GetDisplaySpecifiers(BindingInfo bindingInfo);

        #region Constructors

        protected DisplaySpecifiersStrategy() { }

        #endregion
    } //class DisplaySpecifiersStrategy

    /// <summary>
    /// Strategy of getting Display Specifiers for AD entries on which AD Connector is not installed.
    /// </summary>
    public class EmptyDisplaySpecifiersStrategy : DisplaySpecifiersStrategy
    {
        public override Dictionary<string, ClassDisplaySpecifiers> GetDisplaySpecifiers(BindingInfo bindingInfo)
        {
            // Every call returns the same shared instance, so a caller that adds to it changes the
            // result for all callers.
            return emptyDictionary;
        }

        private static readonly Dictionary<string, ClassDisplaySpecifiers> emptyDictionary = new Dictionary<string, ClassDisplaySpecifiers>(0);
    } //class EmptyDisplaySpecifiersStrategy
}
