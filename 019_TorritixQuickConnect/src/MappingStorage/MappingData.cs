/*
 * Holds per-connection data for mapping and merging: a mapping type plus an anchor id per
 * connection, and for merging an anchor and an attribute name per connection. Both accessors are
 * small dictionaries keyed by connection id. Their indexers return a default value for ids that
 * were never set instead of throwing, so callers can read and write them like arrays.
 */
using System;

using System.Data.SqlClient;

using Torritix.QuickConnect.UnifiedConnectorModel;

using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ConnectorSpace;

namespace Torritix.QuickConnect.MappingStorage
{
    public class MappingData
    {
        /// <summary>
        /// Plain field behind MappingType with no validation; it starts at the enum's default
        /// value.
        /// </summary>
        private QcMappingType mappingType;
        /// <summary>
        /// Created once per instance; the Anchor property returns this same accessor, so writes
        /// made through it are kept.
        /// </summary>
        private readonly IAnchorAccessor anchorAccessor = new AnchorAccessor();

        public QcMappingType MappingType
        {
            get { return mappingType; }
            set { mappingType = value; }
        }

        public IAnchorAccessor Anchor
        {
            get { return anchorAccessor; }
        }
    }

    public class MergingDataKey
    {
        private readonly IAnchorAccessor anchorAccessor = new AnchorAccessor();
        private readonly IAttributeNameAccessor attrNameAccessor = new AttributeNameAccessor();

        public IAttributeNameAccessor AttributeName
        {
            get { return attrNameAccessor; }
        }

        public IAnchorAccessor Anchor
        {
            get { return anchorAccessor; }
        }
        
        public interface IAttributeNameAccessor
        {
            string this[Guid connectionId] { get; set; }
        }
        
        private class AttributeNameAccessor : IAttributeNameAccessor
        {
            /// <summary>
            /// The initial capacity is two entries; more connection ids can still be added.
            /// </summary>
            readonly Dictionary<Guid, string> connectionIdToAttrNameDictionary = new Dictionary<Guid, string>(2);

            #region IAttributeNameAccessor members

            public string this[Guid connectionId]
            {
                get
                {
                    string res;
                    // An unknown connection id reads as null instead of throwing
                    // KeyNotFoundException.
                    return connectionIdToAttrNameDictionary.TryGetValue(connectionId, out res) ? res : null;
                }
                set
                {
                    // Setting an id that is already present replaces its name.
                    connectionIdToAttrNameDictionary[connectionId] = value;
                }
            }

            #endregion
        }
    }

    internal class AnchorAccessor : IAnchorAccessor
    {
        private readonly Dictionary<Guid, Guid> connectionIdToAnchorDictionary = new Dictionary<Guid, Guid>(2);

        #region IAnchorAccessor members

        public Guid this[Guid connectionId]
        {
            get
            {
                Guid result;
                // An unknown connection id reads as Guid.Empty; setting a value replaces any
                // earlier anchor for that id.
                return connectionIdToAnchorDictionary.TryGetValue(connectionId, out result) ? result : Guid.Empty;
            }
            set
            {
                connectionIdToAnchorDictionary[connectionId] = value;
            }
        }
        #endregion
    }
}
