using System;
using System.Collections.ObjectModel;

namespace Act.SDK.Mapping
{
  /// <summary>_</summary>
  public interface INeededMapProvider
  {

    /// <summary>_</summary>
    ReadOnlyDictionary<Type, MapHint> Types { get; }
  }
}
