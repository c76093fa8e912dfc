using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   /// <summary>
   /// How opening one service host went: its name, the result and, when it failed, why.
   /// </summary>
   [DataContract]
   public class ServiceHostOpeningStatus
   {
      [DataMember]
      public string Name { get; set; }

      [DataMember]
      public ServiceHostOpeningResult Result { get; set; }

      [DataMember]
      public string ErrorDetails { get; set; }
   }
}
