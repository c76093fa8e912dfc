/*
 * Data-contract enum classifying operations. Unknown is first, so it is the default value 0 of an
 * unset field.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   [DataContract]
   public enum OperationType
   {
      [EnumMember]
      Unknown,
      [EnumMember]
      Provisioning,
      [EnumMember]
      Updating,
      [EnumMember]
      Deprovisioning,
      [EnumMember]
      PasswordSynchronization
   }
}
