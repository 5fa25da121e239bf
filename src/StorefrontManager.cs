/*
 * Routes achievements, stats, cloud file storage and user identity through one Storefront. It is
 * created in the constructor and set to null if it reports failing to start. Every public call
 * first checks for that null, and several wrap the storefront call so exceptions are logged rather
 * than thrown. Achievement checks read progress from GlobalSave and forward it. The ZALLETRO
 * storefront turns stats into achievements by comparing each value with a fixed threshold.
 * Storefront's do-nothing defaults for file and identity calls stay in place under ZALLETRO, so
 * reads give null, 0 or empty.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class StorefrontManager
{
  private Storefront currentStorefront;
  /// <summary>
  /// The four GlobalSave value keys pushed by CheckStatAchievements. They match the keys of
  /// ZALLETRO's threshold tables, which throw on any other key.
  /// </summary>
  private static List<string> stats = new List<string> { "fully_grown", "animals_purchased", "guests", "trades" };
  public StorefrontManager()
  {
    // ZALLETRO's FailedToInitialise always returns false, so with this storefront the null branch
    // is not taken. When it is, every later call does nothing and returns null, 0 or empty.
    currentStorefront = new ZALLETRO();
    if (currentStorefront.FailedToInitialise())
    {
      currentStorefront = null;
    }
  }
  public string GetStorefrontLanguage()
  {
    // Null with no storefront; ZALLETRO also returns null.
    if (currentStorefront != null)
    {
      return currentStorefront.GetStorefrontLanguage();
    }
    return null;
  }
  public void ResetStatsAndAchievements()
  {
    if (currentStorefront != null)
    {
      Debug.Log("Reset all stats and achievements");
      currentStorefront.ResetStatsAndAchievements();
    }
  }
  public void SetAchievement(string aId)
  {
    if (currentStorefront != null)
    {
      Debug.Log("Set achievement " + aId);
      currentStorefront.SetAchievement(aId);
    }
  }
  /// <summary>
  /// Unlike CheckStat, this has no try block, so an unknown stat name reaching ZALLETRO's threshold
  /// lookup throws to the caller.
  /// </summary>
  public void SetStat(string aId, int v)
  {
    if (currentStorefront != null)
    {
      currentStorefront.SetStat(aId, v);
    }
  }
  public void ClearAchievement(string aId)
  {
    if (currentStorefront != null)
    {
      Debug.Log("Clear achievement " + aId);
      currentStorefront.ClearAchievement(aId);
    }
  }
  internal void CheckAllAchievements()
  {
    CheckLevelAchievements();
    CheckStatAchievements();
  }
  internal void CheckLevelAchievements()
  {
    try
    {
      // Every campaign achievement up to the reached level is set, capped at 10: level 3 sets
      // campaign_1, campaign_2 and campaign_3. A missing "campaign" key throws inside the try and
      // is only logged.
      var level = GlobalSave.instance.campaignProgress["campaign"];
      for (int i = 1; i <= 10; ++i)
      {
        if (level >= i)
        {
          SetAchievement("campaign_" + i);
        }
      }
    }
    catch (Exception e)
    {
      Debug.LogException(e);
    }
  }
  private void CheckStatAchievements()
  {
    try
    {
      // A key missing from GlobalSave values throws inside the loop, so the stats after it in the
      // list are not pushed.
      foreach (string key in stats)
      {
        var value = GlobalSave.instance.values[key];
        SetStat(key, value);
      }
    }
    catch (Exception e)
    {
      Debug.LogException(e);
    }
  }
  internal void CheckStat(string s, int v)
  {
    try
    {
      SetStat(s, v);
    }
    catch (Exception e)
    {
      Debug.LogException(e);
    }
  }
  public virtual void WriteAllText(string name, string contents)
  {
    if (currentStorefront != null)
    {
      try
      {
        // Text is stored as UTF-8 bytes through WriteAllBytes. With ZALLETRO that reaches the base
        // default, which writes nothing.
        var encoding = new UTF8Encoding();
        WriteAllBytes(name, encoding.GetBytes(contents));
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }
  }
  public void WriteAllBytes(string name, byte[] bytes)
  {
    if (currentStorefront != null)
    {
      try
      {
        currentStorefront.WriteAllBytes(name, bytes);
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }
  }
  public void DeleteFile(string name)
  {
    if (currentStorefront != null)
    {
      try
      {
        currentStorefront.Delete(name);
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }
  }
  public void ForgetFile(string name)
  {
    if (currentStorefront != null)
    {
      try
      {
        currentStorefront.Forget(name);
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }
  }
  internal void ReadAndWriteToCloud()
  {
    if (currentStorefront != null)
    {
      try
      {
        currentStorefront.ReadAndWriteToCloud();
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }
  }
  /// <summary>
  /// Returns null with timestamp 0 when there is no storefront or on an exception. ZALLETRO keeps
  /// the base default, which also gives null and 0.
  /// </summary>
  public byte[] ReadAllBytes(string name, out long timestamp)
  {
    if (currentStorefront != null)
    {
      try
      {
        return currentStorefront.ReadAllBytes(name, out timestamp);
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }
    timestamp = 0;
    return null;
  }
  /// <summary>
  /// Decodes UTF-8 from ReadAllBytes, which already catches its own errors, so this catch mainly
  /// covers decoding. A null byte array falls through to the end, where timestamp is reset to 0 and
  /// null is returned.
  /// </summary>
  public string ReadAllText(string name, out long timestamp)
  {
    if (currentStorefront != null)
    {
      try
      {
        var encoding = new UTF8Encoding();
        var bytes = ReadAllBytes(name, out timestamp);
        if (bytes != null)
        {
          return encoding.GetString(bytes);
        }
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }
    timestamp = 0;
    return null;
  }
  /// <summary>
  /// Gives 0 with no storefront or on an exception. ZALLETRO keeps the base default, so it also
  /// gives 0.
  /// </summary>
  internal ulong GetStorefrontUserId()
  {
    if (currentStorefront != null)
    {
      try
      {
        return currentStorefront.GetUserId();
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }
    else
    {
      return 0;
    }
    return 0;
  }
  internal string GetStorefrontUsername()
  {
    // Gives an empty string with no storefront or on an exception, as does ZALLETRO through the
    // base default.
    if (currentStorefront != null)
    {
      try
      {
        return currentStorefront.GetUserName();
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }
    else
    {
      return string.Empty;
    }
    return string.Empty;
  }
}

/// <summary>
/// Achievement and language calls must be implemented. Storage and identity calls default to doing
/// nothing and returning null, 0 or an empty string, so a storefront without cloud storage needs no
/// code for them.
/// </summary>
public abstract class Storefront
{
  public abstract bool FailedToInitialise();
  public abstract string GetStorefrontLanguage();
  public abstract void SetAchievement(string aId);
  public abstract void SetStat(string aId, int v);
  public abstract void ClearAchievement(string aId);
  public abstract void ResetStatsAndAchievements();
  public virtual void WriteAllBytes(string name, byte[] bytes) { }
  public virtual void Delete(string name) { }
  public virtual void Forget(string name) { }
  public virtual void ReadAndWriteToCloud() { }
  public virtual byte[] ReadAllBytes(string name, out long timestamp)
  {
    timestamp = 0;
    return null;
  }
  public virtual ulong GetUserId()
  {
    return 0;
  }
  public virtual string GetUserName()
  {
    return string.Empty;
  }
}

/// <summary>
/// Overrides only the achievement and language side. Each achievement call goes to
/// GalaxyManager.Instance.StatsAndAchievements and does nothing while that is null.
/// </summary>
public class ZALLETRO : Storefront
{
  /// <summary>
  /// Maps language names to two-letter codes; both portuguese and brazilian give pt.
  /// </summary>
  private static Dictionary<string, string> TwoLetterIsoCode = new Dictionary<string, string> {
    {"german", "de"},
    {"english", "en"},
    {"spanish", "es"},
    {"french", "fr"},
    {"polish", "pl"},
    {"schinese", "zh"},
    {"russian", "ru"},
    {"portuguese", "pt"},
    {"brazilian", "pt"}
  };
  /// <summary>
  /// A stat unlocks its achievement, named in achievementByStat, once its value reaches the
  /// threshold here.
  /// </summary>
  private static Dictionary<string, int> statNeeds = new Dictionary<string, int>{
    {"fully_grown", 50},
    {"animals_purchased", 1000},
    {"guests", 1000},
    {"trades", 5}
  };
  private static Dictionary<string, string> achievementByStat = new Dictionary<string, string> {
    {"fully_grown", "grow_50"},
    {"animals_purchased", "animals_purchased_1000"},
    {"guests", "guests_1000"},
    {"trades", "trades_5"}
  };
  public ZALLETRO()
  {
    // Adds the GalaxyManager component to the Backbone object, so the Backbone prefab must exist
    // before a ZALLETRO is built.
    SingletonPrefab<Backbone>.instance.gameObject.AddComponent<GalaxyManager>();
  }
  public override bool FailedToInitialise()
  {
    return false;
  }
  public override string GetStorefrontLanguage()
  {
    return null;
  }
  public override void SetAchievement(string aId)
  {
    if (GalaxyManager.Instance.StatsAndAchievements != null)
    {
      GalaxyManager.Instance.StatsAndAchievements.SetAchievement(aId);
    }
  }
  public override void SetStat(string aId, int v)
  {
    if (GalaxyManager.Instance.StatsAndAchievements != null)
    {
      // Stats are not sent as stats: a value at or above its threshold unlocks the matching
      // achievement. guests at 1000 sets guests_1000, while 999 does nothing. A key missing from
      // statNeeds throws KeyNotFoundException.
      if (v >= statNeeds[aId])
      {
        SetAchievement(achievementByStat[aId]);
      }
    }
  }
  public override void ClearAchievement(string aId)
  {
    if (GalaxyManager.Instance.StatsAndAchievements != null)
    {
      GalaxyManager.Instance.StatsAndAchievements.ClearAchievement(aId);
    }
  }
  public override void ResetStatsAndAchievements()
  {
    if (GalaxyManager.Instance.StatsAndAchievements != null)
    {
      GalaxyManager.Instance.StatsAndAchievements.ResetStatsAndAchievements();
    }
  }
}
