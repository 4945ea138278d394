using Act.Framework.Lookups;
namespace Act.SDK.Mapping
{
  /// <summary>_</summary>
  public interface IActFrameworkWrapper
  {
    /// <summary>_</summary>
    CriteriaColumn GetCriteriaColumn( ICustomFieldInfo propertyFieldDescriptor, string name );
  }
}
