/*
 * Exposes the changed property names, kept out of JSON and data-contract serialization.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Act.SDK.Mapping {
  public interface IDelta {

    [JsonIgnore]
    [IgnoreDataMember]
    IEnumerable<string> ChangedProperties { get; }
  }
}
