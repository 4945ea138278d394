using System;

namespace Act.SDK.Mapping.Attributes
{
  /// <summary>Maps a model property to an Act! field by its name, in the given direction.</summary>
  [AttributeUsage( AttributeTargets.Property )]
  public class CustomFieldMap : Attribute
  {
    /// <summary>_</summary>
    public CustomFieldMap( string customFieldName, PropertyMode mode, bool isCustom )
    {
      this.CustomFieldName = customFieldName;
      this.Mode = mode;
      this.IsCustom = isCustom;
    }

    /// <summary>_</summary>
    public string CustomFieldName { get; protected set; }

    /// <summary>_</summary>
    public PropertyMode Mode { get; protected set; }

    /// <summary>Whether the field is user-defined rather than a system column.</summary>
    public bool IsCustom { get; protected set; }
  }
}
