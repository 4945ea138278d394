using System;

namespace Act.SDK.Mapping.Attributes 
{
  /// <summary>_</summary>
  [AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
  public class MappingIgnoreChild : Attribute
  {
    /// <summary>_</summary>
    public MappingIgnoreChild()
    {
    }
  }
}
