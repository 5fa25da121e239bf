/*
 * Holds the effects one scenario step can apply as public fields left at their defaults when
 * unused, and turns the fields that are set into text through reflection.
 */
using System;
using System.Reflection;

public class ScenarioAction
{
	public string popupMessage;

	public MessageData message;

	public string moveOnToSection;

	public int money;

	public int ecology;

	public int science;

	public ResetOpenLock setOpenLock;

	public bool removeEntranceLock;

	public string activateTrigger;

	public string deactivateTrigger;

	public string sideObjectiveAvailable;

	public string sideObjectiveStart;

	public int maxRank;

	public bool returnToCampaignScreen;

	public bool unpause;

	public string unlock;

	public string[] unlockMany;

	public int basePrestige;

	public int grantChange;

	public bool completeLevel;

	public MerchantData merchant;

	public string[] newStaff;

	public string available;

	public string makeAGuest;

	public EnableMoodletAtRank enableMoodletAtRank;

	public bool whaleSharkCutscene;

	public bool breedingEnabled;

	public override string ToString()
	{
		string text = string.Empty;
		// The runtime type is read, so public fields a subclass adds are listed too.
		Type type = base.GetType();
		FieldInfo[] fields = type.GetFields();
		foreach (FieldInfo fieldInfo in fields)
		{
			object value = fieldInfo.GetValue(this);
			if (!value.IsDefault())
			{
				// Pairs are joined with no separator, so money 5 and science 2 give
				// "money=5science=2".
				text = text + fieldInfo.Name + "=" + value.ToString();
			}
		}
		return text;
	}
}
