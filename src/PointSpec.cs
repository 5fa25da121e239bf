/*
 * Turns the animal stats of an object, and of everything hosted on it, into cached point totals,
 * and pays them out to guests who view it. UpdatePointValue rebuilds the caches from
 * GetCurrentPointValue. It moves any prestige into a flag and keeps a copy scaled down to per-view
 * income. It runs on PostInit, on attach and detach, and on system updates, so the caches must be
 * refreshed before viewing, attraction checks or stickers read them. Each view credits randomly
 * rounded points to the player's resources and counts viewers per day, which drive the estimated
 * income. PointValueSet is the per-PointType float map used for all of this.
 */
using System.Collections.Generic;
using UnityEngine;

public class PointGeneratorData : ObjectDataChild
{
	/// <summary>
	/// Viewer counts for the previous and current day; the estimated income uses the larger of the
	/// two.
	/// </summary>
	public int nViewersYesterday;
	public int nViewersToday;

	private PointGeneratorSpec spec;
	// Value of points used when they are generated (after reduction).
	private PointValueSet cachedPointValues;
	// Value of points as displayed in AttractionFeedback.
	private PointValueSet cachedPointIncome;
	/// <summary>
	/// Set when the freshly computed set had positive prestige, which is then zeroed in
	/// cachedPointValues, so prestige-only generators still count as producing.
	/// </summary>
	private bool generatingPrestige;
	
	/// <summary>
	/// Extra veto checks. Every delegate in the multicast must return true for a guest to be
	/// attracted. JsonIgnore keeps it out of serialized data.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public System.Func<ObjectData, bool> OtherAttractedChecks;
	
	public override void RegisterCallbacks()
	{
		o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
		o.RegisterDo(this, Events.NewDay, NewDay);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMe, ObjectAttachedToMe);
		o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMe, ObjectDetachedFromMe);
		o.RegisterDo(this, Events.PostInit, PostInit);
		o.RegisterDo(this, Events.SystemUpdated, SystemUpdated);
		o.RegisterGet(this, Events.GetStickers, GetStickers);
		// The spec is captured here at registration and later read by GetStickers.
		this.spec = o.GetSpec().pointGenerator;
	}
	
	void PostInit()
	{
		UpdatePointValue();
	}
	
	bool IsAttractedByMe(ObjectData o)
	{
		// A guest is attracted only if fun is its sole moodlet issue and this generator produces
		// points or prestige.
		if(o.guest != null && o.guest.IsNoOtherMoodletIssue(GuestData.Moodlet.fun)
			// Generating points
			&& (!cachedPointValues.IsZero() || generatingPrestige) )
		{
			// Check other modifiers
			if(OtherAttractedChecks != null)
			{
				// The delegates are walked one by one because invoking a multicast Func directly
				// would return only the last delegate's result.
				foreach(var check in OtherAttractedChecks.GetInvocationList())
				{
					if(!((System.Func<ObjectData, bool>)check).Invoke(o))
						return false;
				}
			}
			return true;
		}
		return false;
	}
	
	void AttractionViewedBy(ObjectData viewingObject)
	{
		// Viewers of a generator that produces nothing are ignored entirely: no points, no viewing
		// state and no count.
		if(!cachedPointValues.IsZero() || generatingPrestige)
		{
			// Before adjustment
			var currentPoints = cachedPointIncome.Clone();
			
			// Speed up of viewing using longer recipes for higher income providers
			float percentage = o.GetWithDefault<float>(Events.GetViewPercentage, 1);
			// The per-view income is scaled before rounding, e.g. income {ecology 3} at a
			// percentage of 0.5 gives 1.5. AddRemainder then turns that into 1 or 2.
			currentPoints = currentPoints * percentage;

			// After adjustment
			viewingObject.Do(Events.ViewedPointGenerator, o, currentPoints);
			
			// Rounding
			currentPoints.AddRemainder(o.model);
			
			// minViewPeriod is the floor. Even when rounding leaves zero points, the viewer is
			// still held for this base period.
			int viewPeriod = Parameters.values.minViewPeriod;

			if(!currentPoints.IsZero())
			{
				// After end of period, resource value will be increased.
				var thisViewPeriod = o.Get<int>(Events.GetViewPeriod);
				// A nonzero object-specific view period replaces the formula. Zero means the
				// period is derived from the point total.
				if(thisViewPeriod == 0)
				{
					// Larger payouts hold the viewer longer. With a sum of 4, a power of 0.5 and a
					// multiplier of 10, the extra period would be round(2 * 10) = 20.
					viewPeriod += Mathf.RoundToInt(Mathf.Pow(currentPoints.Sum(), Parameters.values.viewPeriodPower) * Parameters.values.viewPeriodMultiplier);
				}
				else
				{
					viewPeriod += thisViewPeriod;
				}
					
				// The rounded points are credited at the viewer's position, and the view period is
				// passed along with them.
				o.model.playerData.resources.ChangePointsAt(
					currentPoints,
					viewingObject.Get<Vector3>(Events.GetPosition),
					0,
					viewPeriod );
			}
			
			viewingObject.guest.SetViewing(viewPeriod);
			viewingObject.Do(Events.SetAnimation, AnimationData.Create("viewing"));
			nViewersToday ++;
			
			// Rises in the estimate are applied as soon as today's count passes yesterday's. Drops
			// wait for NewDay, so the estimate follows the larger of the two days.
			if(nViewersToday > nViewersYesterday)
			{
				o.model.playerData.resources.UpdateEstimatedPointIncome(o, nViewersToday * cachedPointIncome);
			}
		}
	}
	
	void NewDay()
	{
		// Check difference in viewers. If decreased, update
		if(nViewersYesterday > nViewersToday)
		{
			o.model.playerData.resources.UpdateEstimatedPointIncome(o, nViewersToday * cachedPointIncome);
		}
		
		nViewersYesterday = nViewersToday;
		nViewersToday = 0;
	}
	
	/// <summary>
	/// Returns the cached set itself, not a copy, with prestige already zeroed and before any
	/// downscaling.
	/// </summary>
	internal PointValueSet GetPointSums()
	{
		return cachedPointValues;
	}
	
	void SystemUpdated()
	{
		UpdatePointValue();
	}
	
	void ObjectAttachedToMe(ObjectData child)
	{
		UpdatePointValue();
	}

	void ObjectDetachedFromMe(ObjectData child)
	{
		UpdatePointValue();
	}
	
	/// <summary>
	/// Must run after anything that changes this object's stats or its hosted objects. Poster setup
	/// calls it directly.
	/// </summary>
	public void UpdatePointValue()
	{
		cachedPointValues = GetCurrentPointValue();
		
		// Positive prestige is removed from the values and recorded only as a flag. NegPrestige is
		// left untouched.
		if(cachedPointValues[PointType.Prestige] > 0)
		{
			cachedPointValues[PointType.Prestige] = 0;
			generatingPrestige = true;
		}
		else
		{
			generatingPrestige = false;
		}
		
		// cachedPointValues is cloned before downscaling so that it keeps the full values. For
		// example, ecology 25 becomes income 2.5, and science 4 becomes 0.4, which is raised to 1.
		cachedPointIncome = cachedPointValues.Clone();
		cachedPointIncome.DownScale();
		
		// Update Individual Estimates
		o.model.playerData.resources.UpdateEstimatedPointIncome(o, Mathf.Max(nViewersToday,nViewersYesterday) * cachedPointIncome);
	}
	
	/// <summary>
	/// Sums the host's own adjusted stats, every hosted object's stats, and an optional extra
	/// object or spec. Supplying the extra lets callers preview a placement without touching any
	/// cache. The host's own stats and the extra spec's stats are adjusted against this object,
	/// while hosted and extra objects are adjusted against themselves.
	/// </summary>
	PointValueSet GetCurrentPointValue(ObjectData addObject = null, ObjectSpec addSpec = null)
	{
		var pvs = new PointValueSet();
		var stats = o.Get<AnimalStats>(Events.GetAnimalStats);
		if(stats != null)
		{
			stats.AddAdjustedPoints(pvs, o);
		}
		if(o.hosting != null)
		{
			var hostedObjects = o.hosting.GetObjectsHostedOnMe();
			if(hostedObjects != null)
			{
				foreach(var obj in hostedObjects)
				{
					AddPoints(ref pvs, obj);
				}
			}
		}
		if(addObject != null)
		{
			AddPoints(ref pvs, addObject);
		}
		var addStats = addSpec != null ? addSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats) : null;
		if(addStats != null)
		{
			addStats.AddAdjustedPoints(pvs, o);
		}
		return pvs;
	}
	
	static void AddPoints(ref PointValueSet pvs, ObjectData obj)
	{
		var stats = obj.Get<AnimalStats>(Events.GetAnimalStats);
		if(stats != null)
		{
			stats.AddAdjustedPoints(pvs, obj);
		}
	}
	
	/// <summary>
	/// The preview results are raw sums: prestige is not stripped and nothing is downscaled, unlike
	/// cachedPointValues.
	/// </summary>
	internal PointValueSet GetPointSumsWithAddition(ObjectData addObject)
	{
		return GetCurrentPointValue(addObject);
	}

	internal PointValueSet GetPointSumsWithAddition(ObjectSpec addSpec)
	{
		return GetCurrentPointValue(null, addSpec);
	}

	/// <summary>
	/// Unregisters this object from the player's point generator bookkeeping when it leaves the
	/// world.
	/// </summary>
	void RemovedFromGameWorld()
	{
		o.model.playerData.resources.RemovePointGenerator(o);
	}

	/// <summary>
	/// Stickers show rounded cached ecology and science. Prestige never appears because it is
	/// zeroed in the cache. Mathf.RoundToInt rounds halves to even, so 2.5 shows as 2.
	/// </summary>
	List<StickerData> GetStickers()
	{
		if(spec.noPointStickers)
			return null;
		var stickers = new List<StickerData>();
		int eco = Mathf.RoundToInt(cachedPointValues[PointType.Ecology]);
		if(eco != 0)
			stickers.Add(new StickerData("ecology", eco.ToString(), SS.Get("pointSticker", SS.Get("ecology"), "ecology"), 1));
		int sci = Mathf.RoundToInt(cachedPointValues[PointType.Science]);
		if(sci != 0)
			stickers.Add(new StickerData("science", sci.ToString(), SS.Get("pointSticker", SS.Get("science"), "science"), 2));
		return stickers;
	}
}

/// <summary>
/// CreateData only attaches a PointGeneratorData when the object has none. Load reads nothing.
/// </summary>
public class PointGeneratorSpec : AbstractObjectSpec
{
	public bool noPointStickers;
	
	public override void Load(ObjectSpec spec)
	{
	}

	public override void CreateData(ObjectData o)
	{
		if(o.pointGenerator == null)
			o.pointGenerator = new PointGeneratorData();
	}
}

public class PointValue
{
	public PointType type;
	public float value;
	public PointValue(PointType type, float value)
	{
		this.type = type;
		this.value = value;
	}
}

/// <summary>
/// Float points keyed by PointType. The arithmetic operators return new sets, while RoundDown,
/// DownScale, AddRemainder, NoNeg, Add and AddWithFactor change the set in place.
/// </summary>
public class PointValueSet : AutoPrimitiveDictionary<PointType, float>
{
	public PointValueSet()
	{
	}
	
	public PointValueSet(int ecology, int science, int prestige)
	{
		this[PointType.Ecology] = ecology;
		this[PointType.Science] = science;
		this[PointType.Prestige] = prestige;
	}

	public PointValueSet Add(PointValue pointValue)
	{
		this[pointValue.type] = this[pointValue.type] + pointValue.value;
		return this;
	}
	
	/// <summary>
	/// The result holds the union of both key sets. Keys found only in b come out negated.
	/// </summary>
	public static PointValueSet operator -(PointValueSet a, PointValueSet b)
	{
		var c = new PointValueSet();
		
		foreach (var ptype in a.Keys)
			c[ptype] += a[ptype];
		foreach (var ptype in b.Keys)
			c[ptype] -= b[ptype];
		return c;
	}
	
	/// <summary>
	/// Either operand may be null and is treated as empty, so null + null yields an empty set.
	/// </summary>
	public static PointValueSet operator +(PointValueSet a, PointValueSet b)
	{
		var c = new PointValueSet();
		
		if(a != null)
		{
			foreach (var ptype in a.Keys)
				c[ptype] += a[ptype];
		}
		if(b != null)
		{
			foreach (var ptype in b.Keys)
				c[ptype] += b[ptype];
		}
			
		return c;
	}
	
	/// <summary>
	/// The loop runs over a copy of Keys so that writing values does not alter the collection being
	/// enumerated. Flooring turns -1.5 into -2.
	/// </summary>
	public void RoundDown()
	{
		foreach (var ptype in new List<PointType>(Keys))
			this[ptype] = Mathf.Floor(this[ptype]);
	}
	
	public static PointValueSet operator *(PointValueSet b, int a)
	{
		var c = new PointValueSet();
		foreach (var ptype in b.Keys)
			c[ptype] = b[ptype] * a;
		return c;
	}

	public static PointValueSet operator *(int a, PointValueSet b)
	{
		return b * a;
	}
	
	public static PointValueSet operator *(PointValueSet b, float a)
	{
		var c = new PointValueSet();
		foreach (var ptype in b.Keys)
			c[ptype] = b[ptype] * a;
		return c;
	}
	
	public override string ToString()
	{
		var str = string.Empty;
		foreach (var ptype in Keys)
		{
			var val = this[ptype];
			if (val != 0)
			{
				// Values are shown rounded to whole numbers with an explicit sign, e.g. 2.6
				// becomes "+3". Nonzero values that round to zero use the blank third section.
				str += val.ToString("+#;-#; ") + Utility.TextSprite(ptype.ToString().ToLowerInvariant()) + " ";
			}
		}
		return str;
	}

	private static Color posColor = Utility.ColorFromHex(0x8FD67CFF);
	private static Color negColor = Utility.ColorFromHex(0xD3644EFF);
	/// <summary>
	/// Only one colour is applied to the whole string: that of the last nonzero entry in key order,
	/// so mixed signs take the sign of whichever comes last.
	/// </summary>
	public string ToStringWithColor()
	{
		var str = string.Empty;
	  	var color = UnityEngine.Color.white;
		foreach (var ptype in Keys)
		{
			var val = this[ptype];
			if (val != 0)
			{
				str += val.ToString("+#;-#; ") + Utility.TextSprite(ptype.ToString().ToLowerInvariant()) + " ";
			    color = Col(this[ptype]);
			}
		}
		return str.ColoriseText(color);
	}

	private static Color Col(float value)
	{
	    if (value < 0)
	        return negColor;
	    else if (value > 0)
	        return posColor;
	    else
	        return Color.white;


	}


	/// <summary>
	/// The same as ToString, but without a plus sign on positive values.
	/// </summary>
	internal string ToStringNoPlus()
	{
		var str = string.Empty;
		foreach (var ptype in Keys)
		{
			var val = this[ptype];
			if (val != 0)
			{
				str += val.ToString("#;-#; ") + Utility.TextSprite(ptype.ToString().ToLowerInvariant()) + " ";
			}
		}
		return str;
	}

	/// <summary>
	/// Checks exactly these four types with exact float equality; any other key is ignored.
	/// </summary>
	internal bool IsZero()
	{
		return this[PointType.Ecology] == 0 && this[PointType.Science] == 0 && this[PointType.Prestige] == 0 && this[PointType.NegPrestige] == 0;
	}

	internal PointValueSet Clone()
	{
		var clone = new PointValueSet();
		foreach (var key in Keys)
		{
			clone[key] = this[key];
		}
		return clone;
	}

	
	/// <summary>
	/// Clamps negative values to zero in place and returns this same instance for chaining.
	/// </summary>
	internal PointValueSet NoNeg()
	{
		foreach (var ptype in new List<PointType>(Keys))
			this[ptype] = Mathf.Max(0,this[ptype]);
		return this;
	}

	/// <summary>
	/// The total is rounded only once at the end, e.g. 1.4 + 1.4 = 2.8 gives 3.
	/// </summary>
	public int Sum()
	{
		float total = 0;
		foreach (var val in Keys)
		{
			total += this[val];
		}
		return Mathf.RoundToInt(total);
	}
	
	static float PointRatio = 0.1f;
	// Scales all *non-zero* points down to 10%, but not below 1 point.
	internal void DownScale()
	{
		foreach (var ptype in new List<PointType>(Keys))
		{
			// Only positive results below 1 are raised to 1. A value of -5 becomes -0.5 and stays
			// there.
			this[ptype] = this[ptype] * PointRatio;
			if(this[ptype] > 0 && this[ptype] < 1)
				this[ptype] = 1;
		}
	}
	
	/// <summary>
	/// Stochastic rounding: a value of 2.3 becomes 3 with a 30% chance and 2 otherwise, so the
	/// expected payout is kept. For negatives the remainder is at most zero, so -1.3 always becomes
	/// -1.
	/// </summary>
	public void AddRemainder(Model model)
	{
		foreach (var ptype in new List<PointType>(Keys))
		{
			// If points are bwtween 0 and 1, but count as 1, don't round down to 0.
			if(this[ptype] > 0 && this[ptype] < 1)
			{
				this[ptype] = 1;
			}
			else
			{
				var frac = this[ptype] % 1;
				if(model.RandomRange(0f, 1f) < frac)
				{
					this[ptype] = (int)this[ptype] + 1;
				}
				else
				{
					this[ptype] = (int)this[ptype];
				}
			}
		}
	}

	/// <summary>
	/// Adds in place and ignores a null argument. Keys missing from this set are added.
	/// </summary>
	internal void Add(PointValueSet pointValueSet)
	{
		if(pointValueSet != null)
		{
			foreach (var ptype in pointValueSet.Keys)
				this[ptype] += pointValueSet[ptype];
		}
	}

	/// <summary>
	/// Like Add, but each incoming value is multiplied by v first.
	/// </summary>
	internal void AddWithFactor(PointValueSet pointValueSet, float v)
	{
		if(pointValueSet != null)
		{
			foreach (var ptype in pointValueSet.Keys)
				this[ptype] += pointValueSet[ptype] * v;
		}
	}
}
