/*
 * Flag enum with power-of-two values, so sides combine with bitwise OR. For example, SourceObject
 * | Request is 5, and None is 0.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   [Flags]
   [DataContract]
   public enum OperationSide
   {
      [EnumMember]
      None = 0,
      [EnumMember]
      SourceObject = 1,
      [EnumMember]
      TargetObject = 2,
      [EnumMember]
      Request = 4,
      [EnumMember]
      BackSyncRequest = 8
   }
}
