namespace Act.SDK.Mapping.Converters
{
  /// <summary>_</summary>
  public enum DetailFormats
  {
    /// <summary>_</summary>
    auto,

    /// <summary>_</summary>
    rtf,

    /// <summary>_</summary>
    text,

    /// <summary>_</summary>
    html,

    /// <summary>_</summary>
    minimal,

    /// <summary>_</summary>
    full
  }
}
