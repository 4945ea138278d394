using System;
using System.ComponentModel;


namespace Act.SDK.Mapping
{
  /// <summary>_</summary>
  public interface ICustomFieldInfo
  {
    /// <summary>_</summary>
    bool AcceptsNull { get; }

    /// <summary>_</summary>
    PropertyDescriptor Descriptor { get; }

    /// <summary>_</summary>
    object GetDefault { get; }

    /// <summary>_</summary>
    object GetValue( object entity );

    /// <summary>_</summary>
    string Name { get; }

    /// <summary>_</summary>
    Type PropertyType { get; }

    /// <summary>_</summary>
    void SetValue( object entity, object value );

    /// <summary>_</summary>
    string UniqueName { get; }
  }
}
