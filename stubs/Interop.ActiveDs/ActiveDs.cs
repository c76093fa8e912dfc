// Stand-in for the ADSI type library's interop types (Interop.ActiveDs): only the interfaces,
// classes and enums that the code calls. The objects behind them (AdsObject, AdsSchema*) do their
// work over System.DirectoryServices against an LDAP server.
using System.Collections;

namespace Interop.ActiveDs {
    public enum ADS_PROPERTY_OPERATION_ENUM {
        ADS_PROPERTY_CLEAR = 1,
        ADS_PROPERTY_UPDATE = 2,
        ADS_PROPERTY_APPEND = 3,
        ADS_PROPERTY_DELETE = 4
    }

    public enum ADS_DELETE_FLAG_ENUM {
        ADS_DELETE_FLAG_TREE = 1
    }

    /// <summary>A directory object: named attribute values, read and written through a property cache.</summary>
    public interface IADs {
        string Name { get; }
        string Class { get; }
        string ADsPath { get; }
        string Parent { get; }
        object Get( string bstrName );
        object GetEx( string bstrName );
        void Put( string bstrName, object vProp );
        void PutEx( int lnControlCode, string bstrName, object vProp );
        void GetInfo();
        void SetInfo();
    }

    public interface IADsContainer : IEnumerable {
        int Count { get; }
        object Filter { get; set; }
        object MoveHere( string sourceName, string newName );
    }

    public interface IADsDeleteOps {
        void DeleteObject( int lnFlags );
    }

    public interface IADsOpenDSObject {
        object OpenDSObject( string lpszDNName, string lpszUserName, string lpszPassword, int lnReserved );
    }

    public interface IADsClass : IADs {
        bool Abstract { get; }
        bool Auxiliary { get; }
        object MandatoryProperties { get; }
        object OptionalProperties { get; }
        object NamingProperties { get; }
    }

    public interface IADsProperty : IADs {
        bool MultiValued { get; }
        string Syntax { get; }
    }

    /// <summary>A 64-bit value held as two 32-bit halves.</summary>
    public interface IADsLargeInteger {
        int HighPart { get; set; }
        int LowPart { get; set; }
    }

    public interface LargeInteger : IADsLargeInteger {
    }

    public class LargeIntegerClass : LargeInteger {
        public int HighPart { get; set; }
        public int LowPart { get; set; }
    }
}
