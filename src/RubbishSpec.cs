/*
 * Holds the JSON-configured cleaning difficulty for litter objects and attaches a RubbishData to
 * each object built from this spec. Only fields marked JsonProperty are read, and
 * cleaningDifficulty falls back to 20.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.ComponentModel;

[JsonObject(MemberSerialization.OptIn)]
public class RubbishSpec : AbstractObjectSpec {

  [JsonProperty, DefaultValue(20)]
  [Tooltip("The increase in difficulty for each cleaning",
  "Every unit of 'skill' a tank cleaner has improves base cleaning efficiency by 0.1%. The base difficulty is the equivalent of the number of skill points required to clean the rubbish in a single second in an empty tank with a 100% cleaning efficiency. Each tank's difficulty is therefore increased by this value multiplied by the tank's volume, clean risk and litter inverse multipliers - for instance, while a 20l tank has a difficulty of 400, a 40l tank with 200% clean risk and 50% litter has a difficulty of 5000.")]
  public int cleaningDifficulty = 20;

  public override void Load(ObjectSpec spec) {
  }

  public override void CreateData(ObjectData o) {
    // An existing RubbishData is kept, so repeated calls don't reset it.
    if (o.rubbish == null) o.rubbish = new RubbishData();
  }
}
