namespace JalneBex.Counters
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Members are data contract enum members, so renaming one changes what goes over the wire.
    /// </summary>
    [DataContract]
    public enum QcCounterType
    {
        /// <summary>
        /// All objects returned by the connector while importing.
        /// </summary>
        [EnumMember]
        ImportedObjects,

        /// <summary>
        /// Not filtered objects.
        /// </summary>
        [EnumMember]
        FilteredObjects,

        /// <summary>
        /// Objects that don't match with any object in any other connector space.
        /// </summary>
        [EnumMember]
        NotMappedObjects,

        /// <summary>
        /// Objects that have more than one mapping candidates.
        /// </summary>
        [EnumMember]
        AmbiguityObjects,

        /// <summary>
        /// Not mapped and ambiguity objects.
        /// </summary>
        [EnumMember]
        NotMappedAndAmbiguityObjects,

        /// <summary>
        /// Source objects that were mapped to the same target objects.
        /// </summary>
        [EnumMember]
        AlreadyMappedObjects, 
        /// <summary>
        /// Objects queued to be linked to a counterpart in the other system.
        /// </summary>
        [EnumMember]
        ObjectsToMap, 
        /// <summary>
        /// Objects queued to have an existing link removed.
        /// </summary>
        [EnumMember]
        ObjectsToUnmap, 
        /// <summary>
        /// Operations calculated in test mode, before anything is applied.
        /// </summary>
        [EnumMember]
        TestModeOperations, 
        /// <summary>
        /// Counts of completed mapping and unmapping follow, then outcomes of operations.
        /// </summary>
        [EnumMember]
        MappedObjects, 
        [EnumMember]
        UnmappedObjects, 
        /// <summary>
        /// Operations that failed while being built, so they never ran.
        /// </summary>
        [EnumMember]
        OperationCreationErrors, 
        [EnumMember]
        SuccessOperations, 
        [EnumMember]
        FailedOperations
    }
}
