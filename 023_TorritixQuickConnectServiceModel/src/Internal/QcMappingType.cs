/*
 * Data-contract enum classifying mappings. Unknown, the first member, is the default value 0.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   [DataContract]
   public enum QcMappingType
   {
      [EnumMember]
      Unknown,
      [EnumMember]
      ByRule,
      [EnumMember]
      ManualMapping,
      [EnumMember]
      Provisioning,
      [EnumMember]
      ClearMapping,
      [EnumMember]
      SharedMapping
   }
}
