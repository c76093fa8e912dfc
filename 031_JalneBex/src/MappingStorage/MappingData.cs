using System;
using System.Collections.Generic;
using JalneBex.Common.Operations;

namespace JalneBex.MappingStorage
{
    /// <summary>
    /// Mapping data
    /// </summary>
    public class MappingData
    {
        /// <summary>
        /// Gets or sets the type of the mapping.
        /// </summary>
        /// <value>The type of the mapping.</value>
        public QcMappingType MappingType
        {
            get { return mappingType; }
            set { mappingType = value; }
        }

        /// <summary>
        /// Gets the anchor.
        /// </summary>
        /// <value>The anchor.</value>
        public IAnchorAccessor Anchor
        {
            get { return anchorAccessor; }
        }

        /// <summary>
        /// Anchor accessor interface
        /// </summary>
        public interface IAnchorAccessor
        {
            /// <summary>
            /// Holds one anchor per connection id; reading an unknown id returns Guid.Empty instead
            /// of throwing.
            /// </summary>
            Guid this[Guid connectionId] { get; set; }
        }

        /// <summary>
        /// Anchor accessor
        /// </summary>
        private class AnchorAccessor : IAnchorAccessor
        {
            /// <summary>
            /// Capacity 2 because a mapping normally links the two sides of a connection pair.
            /// </summary>
            private readonly Dictionary<Guid, Guid> connectionIdToAnchorDictionary = new Dictionary<Guid, Guid>(2);

            /// <summary>
            /// Gets or sets the <see cref="System.Guid"/> with the specified connection id.
            /// </summary>
            /// <value></value>
            public Guid this[Guid connectionId]
            {
                get
                {
                    Guid anchor;
                    if (connectionIdToAnchorDictionary.TryGetValue(connectionId, out anchor))
                    {
                        return anchor;
                    }
                    return Guid.Empty;
                }
                set
                {
                    // Assigning to an existing connection id overwrites its anchor.
                    connectionIdToAnchorDictionary[connectionId] = value;
                }
            }
        }
        private readonly IAnchorAccessor anchorAccessor = new AnchorAccessor();

        /// <summary>
        /// A new mapping starts as Unknown until its type is set.
        /// </summary>
        private QcMappingType mappingType = QcMappingType.Unknown;
    }
}
