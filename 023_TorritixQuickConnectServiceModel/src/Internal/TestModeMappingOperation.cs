using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Defines test mode entries to be passed to QCServiceOperation to determine progress.
    /// </summary>
    [DataContract]
    public class TestModeMappingOperation : MappingOperationBase, IMappingOperation
    {
        /// <summary>
        /// For AD objects provides objectID assigned in the database.
        /// </summary>
        [DataMember] private Nullable<Int32> sourceObjectId = null;

        /// <summary>
        /// For AD objects provides objectID assigned in the database.
        /// </summary>
        [DataMember] private Nullable<Int32> targetObjectId = null;

        /// <summary>
        /// Simulates already mapped state.
        /// </summary>
        [DataMember] private Boolean isAlreadyMapped = false;

        /// <summary>
        /// Constructs a MappingOperation object.
        /// </summary>
        public TestModeMappingOperation(Guid asSourceConnectionId, Guid asTargetConnectionId)
            : base(asSourceConnectionId, asTargetConnectionId)
        {}
        
        /// <summary>
        /// For AD objects provides objectID assigned in the database.
        /// </summary>
        public Nullable<Int32> SourceObjectId
        {
            // This is a plain field with no validation; null means no database object ID is set.
            get { return sourceObjectId; }
            set { sourceObjectId = value; }
        }

        /// <summary>
        /// For AD objects provides objectID assigned in the database.
        /// </summary>
        public Nullable<Int32> TargetObjectId
        {
            get { return targetObjectId; }
            set { targetObjectId = value; }
        }

        /// <summary>
        /// Simulates already mapped state.
        /// </summary>
        public Boolean IsAlreadyMapped
        {
            // This is a plain flag with no checks; it defaults to false.
            get { return isAlreadyMapped; }
            set { isAlreadyMapped = value; }
        }
    }
}
