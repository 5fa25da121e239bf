/*
 * Holds the lists and parameters read from one data file. fileName carries JsonIgnore, so Json.NET
 * neither writes nor reads it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class DataFile
{
  [JsonIgnore]
  public string fileName;
  public List<ObjectSpec> objects;
  public List<StaffDesign> staff;
  public Parameters parameters;
  public List<AudioClipData> sounds;
  public List<ModInfo> info;
  public List<SideObjective> sideObjectives;
}
