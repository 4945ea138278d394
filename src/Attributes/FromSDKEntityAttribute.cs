using System;
using System.Reflection;

using Act.Framework;
using Act.SDK.Mapping.Exceptions;
using Act.Framework.MutableEntities;

namespace Act.SDK.Mapping.Attributes
{
  /// <summary>_</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class FromSDKEntityAttribute : Attribute
  {
    internal void SetType(Type type)
    {
      this.MutableEntityType = type;
    }

    /// <summary>_</summary>
    public Type MutableEntityType { get; protected set; }

    /// <summary>_</summary>
    public RecordType? RecordType { get; protected set; }

    /// <summary>_</summary>
    public PropertyInfo MutableEntityManagerProperty { get; protected set; }
    /// <summary>_</summary>
    public FromSDKEntityAttribute( Type EntityType )
    {
      // This overload and the one with a record type skip the MutableEntity check and leave
      // MutableEntityManagerProperty null.
      this.MutableEntityType = EntityType;
    }

    /// <summary>_</summary>
    public FromSDKEntityAttribute( Type EntityType, RecordType recordType )
      : this( EntityType )
    {
      this.RecordType = recordType;
    }

    /// <summary>_</summary>
    public FromSDKEntityAttribute( Type EntityType, string propertyName )
    {
      // Only types deriving from MutableEntity are accepted; any other type throws before the
      // manager property is looked up.
      if ( typeof( MutableEntity ).IsAssignableFrom( EntityType ) )
      {
        this.MutableEntityType = EntityType;
      }
      else
      {
        throw new MutableEntityNotFoundException( string.Format( "Type '{0}' does not implement '{1}'", EntityType.FullName, typeof( MutableEntity ).FullName ) );
      }

      // The name must match a public property on ActFramework whose type is a
      // MutableEntityManager, so an unknown name throws FrameworkPropertyNotFound.
      this.MutableEntityManagerProperty = typeof( ActFramework ).GetProperty( propertyName );
      if ( this.MutableEntityManagerProperty == null || ! typeof( MutableEntityManager ).IsAssignableFrom( this.MutableEntityManagerProperty.PropertyType ) )
      {
        throw new FrameworkPropertyNotFound( string.Format( "Could not locate a property of type MutableEntityManager named '{0}' on type Act.Framework.ActFramework", propertyName ) );
      }
    }
    
    /// <summary>_</summary>
    public FromSDKEntityAttribute( Type EntityType, string propertyName, RecordType recordType )
      : this( EntityType, propertyName )
    {
      this.RecordType = recordType;
    }
  }
}
