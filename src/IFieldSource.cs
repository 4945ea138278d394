using System.Reflection;


namespace Act.SDK.Mapping
{
  /// <summary>_</summary>
  public interface IFieldSource
  {
    /// <summary>_</summary>
    ICustomFieldInfo Get( PropertyInfo navigation, string name );
 
    /// <summary>_</summary>
    ICustomFieldInfo Get( string name );
  }
}
