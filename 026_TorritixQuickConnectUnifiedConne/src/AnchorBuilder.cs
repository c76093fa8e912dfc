/*
 * Derives a stable Guid anchor for an entry from a chosen set of its attributes. The public
 * extension gathers the named attributes that exist on the entry. A single attribute holding one
 * non-empty Guid value is used as the anchor directly. Any other set is written as XML, sorted by
 * name, lowercased, and MD5-hashed over UTF-16 bytes into the 16 bytes of a Guid. The anchor of an
 * empty set is computed once, and an entry with none of the named attributes maps to it.
 */
using System;
using System.Linq;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Md5HashGenerator;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
  public static class AnchorBuilder
  {
    public static Guid CreateAnchor( this SystemEntry entry, QcAttributeNameCollection uniqueIdAttributes )
    {
      var anchorAttrs = new QcAttributeCollection() ;

      // Names missing from the entry are skipped, so missing attributes and an empty name list
      // both end at the empty anchor.
      foreach( string attrName in uniqueIdAttributes )
      {
        QcAttribute anchorAttr = entry.Attributes[attrName] ;
        if( anchorAttr != null )
        {
          anchorAttrs.Add( anchorAttr ) ;
        }
      }

      return CreateAnchor( anchorAttrs ) ;
    }

    public static bool HasEmptyAnchor( this SystemEntry entry, QcAttributeNameCollection uniqueIdAttributes )
    {
      return ( entry.CreateAnchor( uniqueIdAttributes ).Equals( emptyAnchor ) ) ;
    }

    private static Guid CreateAnchor( QcAttributeCollection anchorAttrs )
    {
      Guid anchor ;
      // Only the exact case of one attribute with one value bypasses hashing; a Guid.Empty value
      // falls through to the hash.
      if( !IsGuid( anchorAttrs, out anchor ) )
      {
        anchor = new Guid( ComputeMD5Hash( anchorAttrs ) ) ;
      }

      return anchor ;
    }

    private static bool IsGuid( QcAttributeCollection anchorAttrs, out Guid guidValue )
    {
      if( anchorAttrs.Count == 1 )
      {
        QcAttribute uniqueValue = anchorAttrs.First() ;
        if( uniqueValue.Values.Count == 1 )
        {
          guidValue = uniqueValue.GetGuidValue() ;
          return ( guidValue != Guid.Empty ) ;
        }
      }

      guidValue = Guid.Empty ;
      return false ;
    }

    private static byte[] ComputeMD5Hash( QcAttributeCollection anchorAttrs )
    {
      // Lowercasing makes the anchor case-insensitive: values "Bob" and "bob" produce the same XML
      // and so the same hash.
      string anchorXml = XmlTools.GetXmlRepresentation( anchorAttrs, WriteAnchorXml ).ToLower() ;
      return Md5HashGenerator.Md5HashGenerator.GetHashBytes( anchorXml, System.Text.Encoding.Unicode ) ;
    }

    private static void WriteAnchorXml( XmlWriter writer, QcAttributeCollection anchorAttrs )
    {
      writer.WriteStartElement( "qcObjectIdentifier" ) ;
      writer.WriteStartElement( "qcAttributeCollection" ) ;

      // Sorting by name keeps the anchor independent of the order of the unique-id list; two
      // attributes with the same name make ToDictionary throw.
      var sortedDict = new System.Collections.Generic.SortedDictionary<string, QcAttribute>( anchorAttrs.ToDictionary( attr => attr.Name ) ) ;
      foreach( QcAttribute attribute in sortedDict.Values )
      {
        writer.WriteStartElement( "qcAttribute" ) ;

        writer.WriteAttributeString( "name", attribute.Name ) ;
        writer.WriteAttributeString( "type", Enum.GetName( typeof( QcAttributeType ), attribute.Type ) ) ;
        writer.WriteAttributeString( "operation", Enum.GetName( typeof( QcAttributeOperation ), QcAttributeOperation.Replace ) ) ;

        writer.WriteStartElement( "values" ) ;
        for( var i = 0; i < attribute.Values.Count; i++ )
        {
          writer.WriteStartElement( "value" ) ;

          object value = attribute.Values[i] ;
          string valueString ;

          if( value != null )
          {
            switch( attribute.Type )
            {
              case QcAttributeType.String:
                valueString = value.ToString() ;
                // Text that XML can't carry as written is base64-encoded into an attribute beside
                // a corrected copy, so distinct raw values still hash differently.
                if( !XmlTools.IsValidXmlString( valueString ) || XmlTools.IsWhiteSpaceXmlString( valueString ) || valueString.Contains( "\r" ) )
                {
                  string encodedValue = StringUtility.Base64EncodeString( valueString ) ;
                  writer.WriteAttributeString( "encodedValue", encodedValue ) ;
                  valueString = XmlTools.CorrectXmlStringToMakeValid( valueString ) ;
                }
                break;

              case QcAttributeType.Binary:
                var bytes = ( byte[] )value ;
                // Bytes become dash-separated hex, e.g. {0x0A, 0xFF} gives "0A-FF".
                valueString = BitConverter.ToString( bytes ) ;
                break;

              default:
                valueString = value.ToString() ;
                break;
            }

            writer.WriteString( valueString ) ;
          }

          writer.WriteEndElement() ;
        }

        writer.WriteEndElement() ;
        writer.WriteEndElement();
      }

      writer.WriteEndElement() ;
      writer.WriteEndElement() ;
    }

    private static readonly Guid emptyAnchor = CreateAnchor( new QcAttributeCollection() ) ;
  }
}
