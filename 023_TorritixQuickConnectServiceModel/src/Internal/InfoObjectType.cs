/*
 * Data-contract enum returned by the GetInfoMessageType operations; None is the default value 0.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   [DataContract]
   public enum InfoObjectType
   {
      [EnumMember]
      None,
      [EnumMember]
      DuplicateAnchor
   }
}
