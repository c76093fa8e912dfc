/*
 * Holds internal string constants for attribute names, a namespace key, two fixed identifiers and
 * a marker value, for use elsewhere in the connector; the class has no other members.
 */
namespace Torritix.QuickConnect.Connectors.RalveLia
{
  class Constants
  {
    internal const string XObjectKey = "XObjectKey";
    internal const string XDateUpdated = "XDateUpdated";
    internal const string VI_Consistent = "VI_Consistent";
    internal const string XTouched = "XTouched";

    internal const string USERDATA = "USERDATA";
    internal const string Namespace = "namespace";

    internal const string VirtualDomainTable = "B89B8BB5-F131-4a55-B38D-62C7AAF1C8D0";

    internal const string PwdAttribute = "password_0AAAE983-9DA8-47c7-A77C-608BF9787A7C";

    internal const string UnsObjectID = "__unsObjectId__";

    internal const string VI_Consistent_DeletedObject = "D";
  }
}
