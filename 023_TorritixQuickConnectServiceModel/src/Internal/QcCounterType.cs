/*
 * Data-contract enum naming the counters kept for a run, from import and filtering through mapping
 * to operation creation and outcome. Members take implicit values from 0 upward in declaration
 * order. The data contract serializer writes member names, so renaming a member breaks the wire
 * format, while reordering changes only the numeric values.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   [DataContract]
   public enum QcCounterType
   {
      [EnumMember]
      ImportedObjects,
      [EnumMember]
      ImportObjectsArrangedFromDuplicates,
      [EnumMember]
      FilteredObjects,
      [EnumMember]
      NotFilteredObjects,
      [EnumMember]
      NotMappedObjects,
      [EnumMember]
      AmbiguityObjects,
      [EnumMember]
      NotMappedAndAmbiguityObjects,
      [EnumMember]
      AlreadyMappedObjects,
      [EnumMember]
      ObjectsToMap,
      [EnumMember]
      ObjectsToUnmap,
      [EnumMember]
      TestModeOperations,
      [EnumMember]
      MappedObjects,
      [EnumMember]
      UnmappedObjects,
      [EnumMember]
      OperationCreationErrors,
      [EnumMember]
      SuccessOperations,
      [EnumMember]
      FailedOperations
   }
}
