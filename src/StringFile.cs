/*
 * A string-to-string dictionary that also carries a file name, which JsonIgnore excludes.
 */
using Newtonsoft.Json;
using UnityEngine;
using System.Collections.Generic;

public class StringFile : Dictionary<string, string>
{
  [JsonIgnore]
  public string fileName;
}
