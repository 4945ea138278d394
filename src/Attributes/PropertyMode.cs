namespace Act.SDK.Mapping.Attributes {

  /// <summary>_</summary>
  public enum PropertyMode
  {
    /// <summary>_</summary>
    ToEntity,

    /// <summary>_</summary>
    FromEntity,

    /// <summary>_</summary>
    TwoWay
  }
}
