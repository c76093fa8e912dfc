using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Provides settings for multi-valued attributes synchronization.
    /// </summary>
    public class ReferencesSyncOptions
    {

        #region Constructors and deconstructors

        /// <summary>
        /// Creates a new instance with default property values.
        /// </summary>
        internal ReferencesSyncOptions()
        {
            // Type names are compared without regard to case, so "User" and "user" count as the
            // same entry and a duplicate is not added twice.
            IgnoredSourceTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            IgnoredTargetTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // DefaultNotMappedAction is never assigned, so it holds the enum's default value, the
            // member equal to zero.
            NotMappedAction = DefaultNotMappedAction;
            // Both lists start not inverted; IgnoredSourceTypesEnabled and
            // IgnoredTargetTypesEnabled also start false, the bool default.
            InvertIgnoredSourceTypes = false;
            InvertIgnoredTargetTypes = false;
        }

        #endregion

        /// <summary>
        /// Gets or sets not-mapped action.
        /// </summary>
        public NotMappedReferencesAction NotMappedAction { get; set; }

        /// <summary>
        /// Gets the collection of attributes referencing users that must not be synchronized.
        /// </summary>
        public ICollection<string> IgnoredSourceTypes { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating if the <see cref="IgnoredSourceTypes"/> list is enabled.
        /// </summary>
        public bool IgnoredSourceTypesEnabled { get; set; }

        /// <summary>
        /// Indicates if ignored source types should be inverted
        /// </summary>
        public bool InvertIgnoredSourceTypes { get; set; }

        /// <summary>
        /// Gets the collection of attributes referenced by users that must not be synchronized.
        /// </summary>
        public ICollection<string> IgnoredTargetTypes { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating if the <see cref="IgnoredTargetTypes"/> list is enabled.
        /// </summary>
        public bool IgnoredTargetTypesEnabled { get; set; }

        /// <summary>
        /// Indicates if ignored target types should be inverted
        /// </summary>
        public bool InvertIgnoredTargetTypes { get; set; }

        /// <summary>
        /// Gets default not-mapped references action.
        /// </summary>
        public static readonly NotMappedReferencesAction DefaultNotMappedAction;

        static ReferencesSyncOptions()
        {
        }

    }
}
