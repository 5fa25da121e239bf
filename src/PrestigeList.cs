using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Try not to access this much on the main thread. Almost all code that uses it should be in the model thread code.
/// </summary>
public class PrestigeList : HashSet<PrestigeData>
{
	Model model;

	/// <summary>
	/// Running total of all stored values, kept equal to their sum by Cache and RemoveThought.
	/// </summary>
	int sum = 0;

	// Dictionaries are difficult to unwind and reverse assuming you don't put in the value as part of the key, so use this HashSet to caluclate and unwind the running prestige total.

	AutoDictionary<int, HashSet<PrestigeData>> byTickBucket = new AutoDictionary<int, HashSet<PrestigeData>>();
	AutoDictionary<int, HashSet<PrestigeData>> byGuest = new AutoDictionary<int, HashSet<PrestigeData>>();
	AutoDictionary<string, HashSet<PrestigeData>> byThought = new AutoDictionary<string, HashSet<PrestigeData>>();
	AutoDictionary<int, HashSet<PrestigeData>> byPointGenerator = new AutoDictionary<int, HashSet<PrestigeData>>();

	int lastTickBucket;

	/// <summary>
	/// Rebuilds the indexes and the sum from elements already in the set, so it must run only once
	/// per load, or the sum is counted twice.
	/// </summary>
	internal void Init(Model model)
	{
		this.model = model;

		foreach(var element in this)
		{
			Cache(element);
		}

		lastTickBucket = model.dateAndTimeData.GetTickBucket();
	}

	public void Update()
	{
		var currentTickBucket = model.dateAndTimeData.GetTickBucket();

		// When the bucket changes, thoughts stored under the new bucket number are dropped, so
		// each bucket number is reused and old entries in it expire.
		if(currentTickBucket != lastTickBucket)
		{
			RemoveThoughtsAssociatedWithTickBucket(currentTickBucket);
			lastTickBucket = currentTickBucket;
		}
    }

	public void AddThought(PrestigeData pd, bool createPointBubble)
    {
		Add(pd);
		Cache(pd);

		if(createPointBubble)
        {
			// A zero value adds no bubble; negative values are shown as positive NegPrestige, and
			// the last argument grows with size, for example 20 × 3 = 60 for ±3.
			if(pd.value != 0)
            {
				var pValue = new PointValueSet();
				if(pd.value > 0)
                {
					pValue[PointType.Prestige] = pd.value;
                }
                else
                {
					pValue[PointType.NegPrestige] = -pd.value;
                }

				model.playerData.resources.ChangePointsAt(pValue, model.GetObjectByUID(pd.guestUID).Get<Vector3>(Events.GetPosition), 0, 20 * Mathf.Abs(pd.value));
			}
        }
    }

	/// <summary>
	/// Emptied guest, thought and generator groups are removed so that byGuest.Count counts only
	/// guests who still have thoughts; empty tick buckets are kept.
	/// </summary>
	private void RemoveThought(PrestigeData pd)
	{
		Remove(pd);
		sum -= pd.value;
		byTickBucket[pd.tickBucket].Remove(pd);
		byGuest[pd.guestUID].Remove(pd);
		byPointGenerator[pd.pointGeneratorUID].Remove(pd);
		byThought[pd.thought].Remove(pd);

		if(byThought[pd.thought].Count == 0)
        {
			byThought.Remove(pd.thought);
        }

		if(byPointGenerator[pd.pointGeneratorUID].Count == 0)
        {
			byPointGenerator.Remove(pd.pointGeneratorUID);
        }

		if(byGuest[pd.guestUID].Count == 0)
        {
			byGuest.Remove(pd.guestUID);
        }
	}

	public void Cache(PrestigeData pd)
	{
		sum += pd.value;
		byTickBucket[pd.tickBucket].Add(pd);
		byGuest[pd.guestUID].Add(pd);
		byPointGenerator[pd.pointGeneratorUID].Add(pd);
		byThought[pd.thought].Add(pd);
	}

	internal IEnumerable<PrestigeData> GetThoughtsAssociatedWithGuest(ObjectData o)
	{
		HashSet<PrestigeData> data;
		return byGuest.TryGetValue(o.uid, out data) ? data : Enumerable.Empty<PrestigeData>();
	}

	public void RemoveThoughtsAssociatedWithTickBucket(int tickBucket)
	{
		foreach(var pd in new List<PrestigeData>(byTickBucket[tickBucket])) // We must copy! Because removing deletes the original.
		{
			RemoveThought(pd);
		}
	}

	internal int GetTargetPrestige()
	{
		return sum;
	}

	internal Dictionary<string, HashSet<PrestigeData>> GetGroupedThoughts()
    {
		return byThought;
    }

	/// <summary>
	/// Gives the percentage of guests with thoughts who have a thought on this generator, for
	/// example 3 of 12 gives 25.
	/// </summary>
	public int GetCurrentViewRate(ObjectData viewed)
    {
		var uids = new HashSet<int>();
		var thoughts = byPointGenerator[viewed.uid];

		foreach(var thought in thoughts)
        {
			uids.Add(thought.guestUID);
        }

		return byGuest.Count == 0 ? 0 : Mathf.RoundToInt((100f * uids.Count) / byGuest.Count);
    }

	internal int GetPrestigeFromPointGenerators(IEnumerable<ObjectData> collection)
	{
		return collection.Sum(o =>
		{
			HashSet<PrestigeData> data;
			// Does this point generator have any guests' thoughts attached to it?
			if(byPointGenerator.TryGetValue(o.uid, out data))
			{
				// Sum the thoughts.
				return data.Sum(p => p.value);
				}
			else
            {
				return 0;
            }
		});
    }

	/// <summary>
	/// Clears every thought and each guest's visited and seen lists, so guests can produce thoughts
	/// again from scratch.
	/// </summary>
	internal void OnCreate(Model model)
	{
		Clear();

		foreach(var obj in model.objects)
        {
			if(obj.guest != null)
            {
				obj.guest.attractionsVisitedUID.Clear();
				obj.guest.seen.Clear();
            }
        }
	}
}
