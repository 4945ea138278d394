/*
 * Converts detail text between HTML, RTF and plain text through DocSmith, and guesses a content's
 * format from its RTF header. It also supplies a Json.NET converter for string-keyed dictionaries.
 * That converter writes every value as a string except booleans, and reads objects back into a
 * case-insensitive dictionary.
 */
using System;
using System.Text.RegularExpressions;

using Newtonsoft.Json;

using Act.Framework;
using Act.Shared.Utilities;
using Act.Framework.Lookups;

namespace Act.SDK.Mapping.Converters
{
  /// <summary>_</summary>
  public class DocumentConverter
  {
    private static readonly Regex removeDivStyles;

    static DocumentConverter()
    {
      DocumentConverter.removeDivStyles = new Regex( "<div[^>]*?>" );
    }

    /// <summary>_</summary>
    public static string Convert( DetailFormats from, DetailFormats to, string content )
    {
      // The auto, minimal and full source formats fall to the default case, so their content comes
      // back unchanged whatever the target is.
      switch ( from )
      {
        case DetailFormats.html:
          switch ( to )
          {
            case DetailFormats.rtf:
              return DocSmith.ConvertToRtf( content );
            case DetailFormats.text:
              return DocSmith.ConvertToPlainText( content );
            // A same-format target such as html to html, or any target the inner switch doesn't
            // handle, returns the input as it is.
            default:
              return content;
          }

        case DetailFormats.rtf:
          switch ( to )
          {
            case DetailFormats.text:
              return DocSmith.ConvertToPlainText( content );
            case DetailFormats.html:
              return DocSmith.ConvertToHTML( content );
            default:
              return content;
          }

        case DetailFormats.text:
          switch ( to )
          {
            case DetailFormats.rtf:
              return DocSmith.ConvertToRtf( content );
            case DetailFormats.html:
              return DocSmith.ConvertToHTML( content );
            default:
              return content;
          }

        default:
          return content;
      }
    }

    /// <summary>_</summary>
    public static DetailFormats ContentFormat( string content, DetailFormats transform )
    {
      // Null or empty content has nothing to detect, so the caller's format is echoed back;
      // ContentFormat("", text) gives text.
      if ( string.IsNullOrEmpty( content ) )
      {
        return transform;
      }
      
      if ( DocumentConverter.IsRichText( content ) )
      {
        return DetailFormats.rtf;
      }
      // Anything without the RTF header is reported as HTML, plain text included.
      return DetailFormats.html;
    }
 
    /// <summary>_</summary>
    public static bool IsRichText( string content )
    {
      // Leading whitespace is skipped and the match is ordinal, so "  {\rtf1\ansi..." counts as
      // RTF while "{\RTF1" does not.
      return content != null && content.TrimStart().StartsWith( "{\\rtf1", StringComparison.Ordinal );
    }
  }

  /// <summary>_</summary>
  // Necessary to deal with values that aren't serializable like DateTime.
  // See: https://github.com/dotnet/corefx/issues/43352#issuecomment-545685411
  public class DictionaryValueToStringConverter : JsonConverter
  {
    /// <summary>_</summary>
    public override bool CanConvert( Type objectType )
    {
      // This matches only types whose generic definition is IDictionary<,> itself; a concrete
      // Dictionary<,> type is not matched.
      return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof( System.Collections.Generic.IDictionary<,> );
    }


    private static bool HasGenericTypeDefinition( Type objectType, Type typeDefinition )
    {
      return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeDefinition;
    }

    /// <summary>_</summary>
    public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
    {
      if ( reader.TokenType == JsonToken.Null )
      {
        return null;
      }

      // The current object is loaded from the reader and parsed again from its JSON text.
      var destination = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>( Newtonsoft.Json.Linq.JObject.Load( reader ).ToString() );

      if ( destination != null )
      {
        // The copy uses OrdinalIgnoreCase, so "Name" and "name" find the same entry; two keys that
        // differ only by case make the constructor throw ArgumentException.
        return new System.Collections.Generic.Dictionary<string, object>( destination, StringComparer.OrdinalIgnoreCase );
      }

      return null;
    }

    /// <summary>_</summary>
    public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
    {
      var source = value as System.Collections.Generic.IDictionary<string, object>;
      writer.WriteStartObject();

      // Serialize the IDictionary.
      if ( source != null )
      {
        foreach ( var pair in source )
        {
          writer.WritePropertyName( pair.Key );

          if ( pair.Value is DateTime )
          {
            // The DateTime is marked Local without shifting its clock value, so the written offset
            // is the machine's local UTC offset.
            DateTimeOffset localTime = DateTime.SpecifyKind( (DateTime)pair.Value, DateTimeKind.Local );
            writer.WriteValue( pair.Value != null ? localTime.ToString( "yyyy-MM-ddTHH:mm:sszzz" ) : null );
          }
          else if ( pair.Value is Boolean )
          {
            // Booleans stay JSON true or false instead of becoming strings.
            writer.WriteValue( pair.Value );
          }
          else
          {
            // Other values are written through ToString, so numbers become strings; null values
            // are written as JSON null.
            writer.WriteValue( pair.Value != null ? pair.Value.ToString() : null );
          }
        }
      }

      writer.WriteEndObject();
    }
  }
}
