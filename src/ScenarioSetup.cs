/// <summary>
/// Holds one scenario setup as integer fields plus an id; the copy constructor, used by Clone,
/// copies every setting field and always sets id to "custom". SetSetting and GetSetting reach a
/// field through reflection by its exact public field name, so setting ids used elsewhere must
/// match these field names and hold int values.
/// </summary>
public class ScenarioSetup
{
	public string id;
	public int startRank;
	public int includeFreshwater;
	public int fishAvailability;
	public int equipmentAvailability;
	public int randomise;
	public int sideObjectives;
	public int trades;
	public int merchants;
	public int unlimitedMoney;

	public ScenarioSetup()
	{
	}

	public ScenarioSetup(ScenarioSetup presetToCopy)
	{
		id = "custom";
		startRank = presetToCopy.startRank;
		includeFreshwater = presetToCopy.includeFreshwater;
		fishAvailability = presetToCopy.fishAvailability;
		equipmentAvailability = presetToCopy.equipmentAvailability;
		randomise = presetToCopy.randomise;
		sideObjectives = presetToCopy.sideObjectives;
		trades = presetToCopy.trades;
		merchants = presetToCopy.merchants;
		unlimitedMoney = presetToCopy.unlimitedMoney;
	}

	internal ScenarioSetup Clone()
	{
		return new ScenarioSetup(this);
	}

	internal void SetSetting(string settingId, int v)
	{
		GetType().GetField(settingId).SetValue(this, v);
	}

	internal int GetSetting(string settingId)
	{
		return (int)GetType().GetField(settingId).GetValue(this);
	}
}
