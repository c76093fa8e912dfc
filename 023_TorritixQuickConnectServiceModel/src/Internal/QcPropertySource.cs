/*
 * Data-contract enum of property sources, ranging from plain properties and attributes to nested
 * operations and parent objects. Property is the default value 0.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   [DataContract]
   public enum QcPropertySource
   {
      [EnumMember]
      Property,
      [EnumMember]
      Attribute,
      [EnumMember]
      CustomProperty,
      [EnumMember]
      Image,
      [EnumMember]
      Multiple,
      [EnumMember]
      NestedOperations,
      [EnumMember]
      ParentObject
   }
}
