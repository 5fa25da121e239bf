/*
 * Evaluates scenario objectives against the game model and collects the strings that fill in each
 * objective's progress text. Each Condition holds many optional public sub-condition fields filled
 * from JSON. Load picks the one that is set, stores it in the private condition field and attaches
 * the owning section, so Load must run before IsComplete, HasInserts, GetHashCode or the equality
 * checks that reach the sub-condition. Counting sub-conditions keep their latest progress in a
 * private howMany (or lastValue) during IsComplete and raise changed when it moves. HasInserts
 * reads and clears that flag, and AddInserts reports the stored value, so it reflects the most
 * recent IsComplete call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System.Reflection;
using System.Linq;

// These conditions serve as a way of creating story objectives for the player.

public class Condition {

	/// <summary>
	/// Base for every objective kind: IsComplete tests the model, and AddInserts appends text
	/// arguments drawn from values cached by that test.
	/// </summary>
	public abstract class SubCondition {

		/// <summary>
		/// Attached by Condition.Load rather than read from JSON; ObjectivesComplete reads it.
		/// </summary>
		[JsonIgnore]
		public ScenarioSection section;
		/// <summary>
		/// When true, Condition.AddInserts forwards to this sub-condition and Condition.HasInserts
		/// returns true.
		/// </summary>
		public bool insert;

		/// <summary>
		/// Raised by IsComplete when progress moves; Condition.HasInserts reads and clears it.
		/// JsonIgnore keeps it out of saves and out of the JSON-based equality below.
		/// </summary>
		[JsonIgnore]
		public bool changed;

		public abstract bool IsComplete(Model model);

		/// <summary>
		/// Overrides append in a fixed order, so each Add call's position is that string's index in
		/// insertList.
		/// </summary>
		public virtual void AddInserts(List<string> insertList, Model model) {}

		/// <summary>
		/// Compares compact JSON of both objects under Model.SETTINGS, so two separately loaded
		/// copies with the same settings compare equal; JsonIgnore fields do not take part.
		/// </summary>
		public bool Equals(SubCondition other) {
			if (other == null) return false;
			return JsonConvert.SerializeObject(this, Formatting.None, Model.SETTINGS)
				.Equals(JsonConvert.SerializeObject(other, Formatting.None, Model.SETTINGS));
		}

		/// <summary>
		/// Hashes the same JSON string that Equals compares, so equal sub-conditions hash alike.
		/// </summary>
		public override int GetHashCode() {
			return JsonConvert.SerializeObject(this, Formatting.None, Model.SETTINGS).GetHashCode();
		}

		/// <summary>
		/// A non-SubCondition argument becomes null through the cast and so compares unequal.
		/// </summary>
		public override bool Equals(System.Object obj) {
			return Equals(obj as SubCondition);
		}
	}

	/// <summary>
	/// The active sub-condition, chosen by Load. Because it is private, GetType().GetFields() in
	/// Load never returns it.
	/// </summary>
	private SubCondition condition;
	/// <summary>
	/// Only one of these is expected to be set per objective. Load uses whichever set SubCondition
	/// field reflection returns first.
	/// </summary>
	public Exist exist;
	public AquariumOpen aquariumOpen;
	public Staff staff;
	public HavePoints havePoints;
	public HavePrestigeFromSource havePrestigeFromSource;
	public HaveMoney haveMoney;
	public CombinedPointValue combinedPointValue;
	public TankPointValue tankPointValue;
	public UnlockSpec unlocked;
	public Researching researching;
	public PointIncome pointIncome;
	public Rank rank;
	public HoverDone hoverDone;
	public PanDone panDone;
	public OrbitDone orbitDone;
	public ZoomDone zoomDone;
	public HomeDone homeDone;
	public MoveDone moveDone;
	public PauseDone paused;
	public ObjectivesComplete objectivesComplete;
	public Tank tank;
	public Timer timer;
	public AnimalHungry animalHungry;
	public TicksSinceSectionStarted ticksSinceSectionStarted;
	public TicksSinceSectionFinished ticksSinceSectionFinished;
	public RealTimeSinceSectionStarted realTimeSinceSectionStarted;
	public ItemSold itemSold;
	public ItemDailySold itemDailySales;
	public HaveDailyRevenue haveDailyRevenue;
	public UI ui;
	public Tool tool;
	public Zones zones;
	public Bred bred;
	public CompleteTrade completeTrade;

	/// <summary>
	/// Complete when the number of staff objects reaches quantity; the count is kept only for
	/// inserts and never raises changed.
	/// </summary>
	public class Staff : SubCondition {
		public int quantity;

		[JsonIgnore]
		private int howMany;

		public override bool IsComplete(Model model) {
			HashSet<ObjectData> staff = model.playerData.staffManager.staffObjects;
			howMany = staff.Count;
			
			if (staff.Count < quantity) {
				return false;
			}

			return true;
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString());
			insertList.Add(quantity.ToString());
		}

		/// <summary>
		/// Overrides the JSON comparison with quantity alone, so two Staff conditions with the same
		/// quantity are equal even if insert differs; GetHashCode returns quantity to stay
		/// consistent.
		/// </summary>
		public bool Equals(Staff other) {
			if (other == null) return false;
			return quantity.Equals(other.quantity);
		}

		public override int GetHashCode() {
			return quantity;
		}

		public override bool Equals(System.Object obj) {
			return Equals(obj as Staff);
		}
	}

	/// <summary>
	/// Counts live objects picked by id, tag or spec, in that priority, after every configured
	/// filter, and compares the count (or the number of distinct specs) with quantity.
	/// </summary>
	public class Exist : SubCondition {
		// id, spec and tag select objects to check if the conditions are fulfilled.
		public string insertOverride;
		public string id;
		public string spec;
		public string tag;
		public string eats;
		public int quantity;
		public string hostedOn;
		public string hosts;
		public string[] hostsMany;
		public string hostsTag;
		public string hostsTrait;
		public bool fillTank;
		public bool differentSpec;
		public int size;
		public int footprint;
		public PointValue pointValue;
		public bool earnsScience;
		public GuestData.Moodlet lowMoodlet;
		public bool broken;
		public bool fullyGrown;
		public bool grower;
		public bool coldwater;
		public bool fed;
		public string hasSkill;
		public string talkType;
		public bool aboutToLevel;
		public string salinity;
		public string assignedAccessory;
		public string equippedAccessory;
		public bool breedingHasMate;
		public bool exactQuantity;
		public bool connectedToSomething;

		public Hybrid hybrid;
		public string seen;

		[JsonIgnore]
		private int howMany;

		public override bool IsComplete(Model model) {

			List<ObjectData> selection = null;
			// select objects we're checking for the conditions
			if (id != null) {
				selection = model.GetObjectsBySpecId(id);
			}
			else if (tag != null) {
				selection = model.GetObjectsByTag(tag);
			}
			else if (spec != null) {
				selection = model.GetObjectsByHasSpec(spec);
			}
			else {
				// With no selector the objective is treated as already met.
				Debug.LogWarning("Warning: Objective 'Exist' conditions need either an id, tag or spec to select objects.");
				return true;
			}

			// Each filter below narrows the same list in place, so all set filters must hold
			// together.
			selection.RemoveAll(o => !o.inGameWorld);
			if (fed) selection.RemoveAll(o => !o.animal.fed);
			// Objects whose stats have no eats entry are dropped as well as those eating a
			// different item.
			if (eats != null) selection.RemoveAll(o => o.animal.GetAnimalStats().eats == null || o.animal.GetAnimalStats().eats.item != eats);

			if (coldwater) {
				selection.RemoveAll(o => !o.animal.IsColdwater());
			}

			// check against possible conditions each contributing as splits of the selection
			if (hostedOn != null) {
				// Unhosted objects fail because they have no host object.
				selection.RemoveAll(o => o.hosting.hostObject == null || o.hosting.hostObject.specId != hostedOn);
			}

			if (hosts != null) {
				// Keeps objects hosting more children of spec hosts than GetNeedsMoreThan allows.
				// Without fillTank that limit is 0, so one child is enough.
				selection.RemoveAll(o => o.hosting.GetObjectsHostedOnMe().Count(child => child.specId == hosts) <= GetNeedsMoreThan(o, hosts));
			}

			if (hostsMany != null) {
				// An object stays only if every spec listed in hostsMany appears at least once
				// among its hosted children; a spec listed twice still needs only one child.
				selection.RemoveAll(o => {
					foreach (string h in hostsMany) {
						var hostedObjects = o.hosting.GetObjectsHostedOnMe();
						bool present = false;
						foreach (ObjectData child in hostedObjects) {
							if (child.specId == h) {
								present = true;
								break;
							}
						}
						if (!present) return true;
					}
					return false;
				});
			}

			if (hostsTag != null) {
				selection.RemoveAll(o => o.hosting.GetObjectsHostedOnMe().Count(child => child.HasTag(hostsTag)) == 0);
			}

			if (size != 0) {
				selection.RemoveAll(o => o.animal.size < size);
			}

			if (footprint != 0) {
				// Counts the 'x' characters in the object's map and needs at least footprint of
				// them.
				selection.RemoveAll(o => o.map.Count('x') < footprint);
			}

			if (earnsScience) {
				selection.RemoveAll(o => {
					AnimalStats stats = o.Get<AnimalStats>(Events.GetAnimalStats);
					return stats == null || stats.science == null;
				});
			}

			// Left unset (0, which names no moodlet), no moodlet filter is applied.
			if (lowMoodlet != default(GuestData.Moodlet)) selection.RemoveAll(o => !o.guest.IsMoodletIssue(lowMoodlet));

			if (broken) selection.RemoveAll(o => !o.chemistry.BrokenDown());
			if (fullyGrown) selection.RemoveAll(o => !o.animal.IsFullyGrown());
			if (grower) selection.RemoveAll(o => o.GetSpec().animal.stages.Count <= 1);
			if (hasSkill != null) selection.RemoveAll(o => o.staff == null || !o.staff.skills.ContainsKey(hasSkill));
			if (talkType != null) selection.RemoveAll(o => o.podium == null || o.podium.talkType.insert != talkType);
			// Keeps staff whose experience is at or above 0.99741715f.
			if (aboutToLevel) selection.RemoveAll(o => o.staff == null || o.staff.experience < 0.99741715f);
			if (salinity != null) {
				// "saltwater" is passed to CanGoIn as null; any other salinity string is passed
				// unchanged.
				selection.RemoveAll(o => o.salinity == null || !o.salinity.CanGoIn(salinity == "saltwater" ? null : salinity, false));
			}
			if (assignedAccessory != null) {
				selection.RemoveAll(o => o.staff == null || !o.staff.IsAssignedAccessory(assignedAccessory));
			}
			if (equippedAccessory != null) {
				selection.RemoveAll(o => o.staff == null || !ItemData.DoesHostHaveItem(o, equippedAccessory));
			}
			if (breedingHasMate) {
				selection.RemoveAll(o => o.animal == null || o.animal.breedingData == null || o.animal.breedingData.mateUID == 0);
			}
			if (connectedToSomething) selection.RemoveAll(o => o.connectTo == null || o.connectTo.connectedToUID.Count == 0);
			// Removes from selection in place, see Hybrid.RemoveInvalid.
			if (hybrid != null) hybrid.RemoveInvalid(selection);

			if (seen != null) {
				selection.RemoveAll(o => o.guest == null || !o.guest.seen.unique.ContainsKey(seen));
			}

			// Counts distinct specs among the remaining objects, skipping any whose stats have a
			// baby entry. For example, three adults of spec A and one of spec B give 2.
			if (differentSpec) {
				HashSet<ObjectSpec> specs = new HashSet<ObjectSpec>();
				foreach (ObjectData o in selection) {
					if (!o.CheckStats(stats => stats.baby != null)) {
						specs.Add(o.GetSpec());
					}
				}

				// Returns false if howMany has already been calculated this tick and it isn't different than last tick; prevents log trigger spam on every count change.
				changed = changed || !(howMany == specs.Count);
				// This distinct-spec count, not the object count, is what AddInserts later
				// reports.
				howMany = specs.Count;
				
				if (howMany < quantity) return false;
				// With exactQuantity, overshooting fails too: quantity 3 with 4 matches returns
				// false.
				if (exactQuantity && howMany != quantity) return false;
				return true;
			}

			// Returns false if howMany has already been calculated this tick and it isn't different than last tick; prevents log trigger spam on every count change.
			changed = changed || !(howMany == selection.Count);
			// Changed stays raised across calls because of the OR above, until
			// Condition.HasInserts clears it.
			howMany = selection.Count;

			if (howMany < quantity) return false;
			if (exactQuantity && howMany != quantity) return false;

			return true;
		}

		/// <summary>
		/// Returns how many hosted children must be exceeded. It is 0 unless fillTank is set on a
		/// tank and the child spec is an animal. Then it is tank volume / starting size - 1 in
		/// integer division: volume 100 and size 20 give 4, so 5 children are needed.
		/// </summary>
		private int GetNeedsMoreThan(ObjectData o, string specId) {
			int adjustedQuantity = 0;
			ObjectSpec spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId];
			if (fillTank && o.tank != null && spec.animal != null) {
				// Find how many fill it
				adjustedQuantity = o.tank.GetVolume() / spec.animal.startingSize - 1;
			}
			return adjustedQuantity;
		}

		/// <summary>
		/// Always appends six entries: count, target, display name (insertOverride, then id, then
		/// tag, else empty; spec is never used), two differentSpec strings, and the hybrid name.
		/// </summary>
		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity is progress
			insertList.Add(quantity.ToString());

			if (insertOverride != null) {
				insertList.Add(SS.Get(insertOverride));
			}
			else if (id != null) {
				insertList.Add(SS.Get(id));
			}
			else if (tag != null) {
				insertList.Add(SS.Get(tag));
			}
			else {
				insertList.Add(string.Empty);
			}

			if (differentSpec) {
				insertList.Add(SS.Get("different"));
				insertList.Add(SS.Get("differentStart"));
			}
			else {
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
			}

			// GetDisplayName reads the spec named by id, so a hybrid name is only built from an id
			// selector.
			if (hybrid != null && hybrid.specify != null) {
				insertList.Add(hybrid.GetDisplayName(id));
			}
			else {
				insertList.Add(string.Empty);
			}
		}

		/// <summary>
		/// Filters animals by the colour and pattern indices in their auto-breeding parent data.
		/// </summary>
		public class Hybrid {
			public bool nonDefaultColor;
			public bool nonDefaultPattern;
			public int[] specify;
			public bool differentColor;
			public bool differentPattern;

			/// <summary>
			/// Reads specify[0] as the colour index and specify[1] as the pattern index for the
			/// spec's hybridiser.
			/// </summary>
			internal string GetDisplayName(string specId) {
				return SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId].Get<AnimalStats>(Events.GetAnimalStats).hybridiser.GetDisplayName(specify[0], specify[1]);
			}

			/// <summary>
			/// Objects with no parent data are treated as colour 0 and pattern 0. A non-null
			/// specify requires an exact match and bypasses every other flag.
			/// </summary>
			private bool IsValid(ObjectData o, HashSet<int> set) {
				if (o.animal == null || !o.model.IsBreedingPresent()) return false;
				AnimalStats stats = o.animal.GetAnimalStats();
				if (stats == null || stats.hybridiser == null) return false;

				int colour = 0;
				int pattern = 0;

				Breeding.ParentData pd;
				if (o.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out pd)) {
					colour = pd.hue;
					pattern = pd.pattern;
				}

				if (specify != null) {
					if (specify.Length != 2) {
						Debug.LogWarning("Warning: exist.hybrid.specify objective requirement is not length 2 (colorIndex, patternIndex)");
						return false;
					}
					return colour == specify[0] && pattern == specify[1];
				}

				// A key is still recorded in the set below even when this object already failed a
				// non-default check, so it takes that key from later objects.
				bool valid = true;
				if (nonDefaultColor && colour == 0) valid = false;
				if (nonDefaultPattern && pattern == 0) valid = false;

				if (set != null) {
					int unique;
					// The combined key keeps pairs apart: pattern 2 with colour 5 gives 2005. With
					// differentPattern alone, colour is ignored.
					if (differentColor && differentPattern) unique = pattern * 1000 + colour;
					else if (differentColor) unique = colour;
					else unique = pattern;

					// The first object with a given key survives; later objects sharing it are
					// removed.
					if (set.Contains(unique)) {
						valid = false;
					}
					else {
						set.Add(unique);
					}
				}

				return valid;
			}

			/// <summary>
			/// The set is fresh per call, so uniqueness is judged only within this one selection;
			/// without either difference flag IsValid receives null and skips that check.
			/// </summary>
			internal void RemoveInvalid(List<ObjectData> collection) {
				HashSet<int> set = null;
				if (differentColor || differentPattern) {
					set = new HashSet<int>();
				}

				collection.RemoveAll(o => !IsValid(o, set));
			}
		}
	}

	/// <summary>
	/// Filters all tank objects by the configured properties, then measures progress with
	/// hostsMany, plantDestructionChanceZero or pointValues, storing the best tank's figure in
	/// howMany.
	/// </summary>
	public class Tank : SubCondition {
		/// <summary>
		/// One requirement on a tank's contents: id or tag selects children, and the remaining
		/// fields are tested per child by FulfilsCriteria.
		/// </summary>
		public class HostData {
			public string insertOverride;
			public string id;
			public string tag;
			public int quantity;
			public bool differentSpec;
			public bool requirementsMet;
			public int animalSizeAtLeast;
			public bool fullyGrown;
			public string eats;
			public bool shoaler;
			public bool wimp;
			public bool activeSwimmer;
			public bool greedy;
			public bool armored;
			public bool bully;
			public bool scavenger;
			public bool plantLover;
			public bool rockLover;
			public bool caveLover;
			public bool nonImmobile;
			public string autofeederType;
			public bool includeConnectedPumps;
		}

		public string salinity;
		public bool isAcidic;
		public bool isHeated;
		public bool isChilled;
		public bool isFiltered;
		public bool isRounded;
		public bool isLit;
		public int light;
		public bool guestsCantAccess;
		public bool adjacentPlatform;
		public bool accessible;
		public bool noEquipmentConnected;
		public bool connectedToPump;
		public int footprint;
		public int sizeM;
		public int sizeN;
		public int volume;
		public string isSpec;
		public int rock;
		public int plant;
		public int cave;
		public int floatingCover;
		public int bogwood;
		public int fluffyFoliage;
		public int flatSurface;
		public int verticalSurface;
		public int isNotUID;
		public int skimming;
		public HostData[] hostsMany;
		public PointValue[] pointValues;
		public int openSpace;
		public bool plantDestructionChanceZero;
		public int land;

		[JsonIgnore]
		private int howMany;

		public override bool IsComplete(Model model) {

			List<ObjectData> selection = model.GetObjectsByHasSpec("tank");
			if (isSpec != null) selection.RemoveAll(o => o.GetModifiedId() != isSpec);

			if (salinity != null) {
				selection.RemoveAll(o => {
					SystemPool pool = model.systemManager.GetPoolByNodeObject(o);
					// Compares the tank's pool water type, where "saltwater" corresponds to a null
					// water type.
					return pool.waterType != (salinity == "saltwater" ? null : salinity);
				});
			}

			if (isNotUID != 0) selection.RemoveAll(o => o.uid == isNotUID);
			if (adjacentPlatform) selection.RemoveAll(o => !o.tank.IsPlatformAdjacent());
			if (accessible) selection.RemoveAll(o => !o.tank.IsAccessibleToFloor());
			// isHeated takes precedence, so isChilled has no effect when both are set.
			if (isHeated) {
				selection.RemoveAll(o => !o.tank.IsSufficientlyHeated());
			}
			else if (isChilled) {
				selection.RemoveAll(o => !o.tank.IsSufficientlyChilled());
			}
			if (isAcidic) {
				selection.RemoveAll(o => !o.tank.IsSufficientlyAcidic());
			}
			if (isLit) selection.RemoveAll(o => !o.tank.IsSufficientlyLit());
			if (light != 0) selection.RemoveAll(o => o.tank.GetLighting() < light);
			if (isRounded) selection.RemoveAll(o => !o.tank.IsRounded());
			if (isFiltered) selection.RemoveAll(o => !o.tank.IsSufficientlyFiltered());
			if (footprint != 0) selection.RemoveAll(o => o.map.Count('x') < footprint);
			if (volume != 0) selection.RemoveAll(o => o.tank.GetVolume() < volume);
			// Tank width and depth are parsed from the spec id by MultisizeSpec, and each set
			// value must match exactly.
			if (sizeM != 0) selection.RemoveAll(o => sizeM != MultisizeSpec.GetMFromId(o.specId));
			if (sizeN != 0) selection.RemoveAll(o => sizeN != MultisizeSpec.GetNFromId(o.specId));

			if (connectedToPump) {
				// Finds at least one
				selection.RemoveAll(o => {
					SystemPool pool = model.systemManager.GetPoolByNodeObject(o);
					return pool.nodeObjects.Count(n => n.mainObject.pump != null) == 0;
				});
			}

			if (rock != 0) selection.RemoveAll(o => {
				int categoryCount, categoryMatches;
				// Only categoryMatches is compared with the required amount; categoryCount is
				// discarded. The following decoration checks work the same way.
				o.tank.CountReqHowMany(TankData.CountLikesRock, TankData.CountHowManyRock, out categoryCount, out categoryMatches);
				return categoryMatches < rock;
			});

			if (plant != 0) selection.RemoveAll(o => {
				int categoryCount, categoryMatches;
				o.tank.CountReqHowMany(TankData.CountLikesPlant, TankData.CountHowManyPlant, out categoryCount, out categoryMatches);
				return categoryMatches < plant;
			});

			if (cave != 0) selection.RemoveAll(o => {
				int categoryCount, categoryMatches;
				o.tank.CountReqHowMany(TankData.CountLikesCave, TankData.CountHowManyCave, out categoryCount, out categoryMatches);
				return categoryMatches < cave;
			});

			if (floatingCover != 0) selection.RemoveAll(o => {
				int categoryCount, categoryMatches;
				o.tank.CountReqHowMany(AnimalStats.LikesFloatingCover.CountLikes, AnimalStats.LikesFloatingCover.CountHowMany, out categoryCount, out categoryMatches);
				return categoryMatches < floatingCover;
			});

			if (bogwood != 0) selection.RemoveAll(o => {
				int categoryCount, categoryMatches;
				o.tank.CountReqHowMany(AnimalStats.LikesBogwood.CountLikesBogwood, AnimalStats.LikesBogwood.CountHowManyBogwood, out categoryCount, out categoryMatches);
				return categoryMatches < bogwood;
			});

			if (fluffyFoliage != 0) selection.RemoveAll(o => {
				int categoryCount, categoryMatches;
				o.tank.CountReqHowMany(AnimalStats.LikesFluffyFoliage.CountLikes, AnimalStats.LikesFluffyFoliage.CountHowMany, out categoryCount, out categoryMatches);
				return categoryMatches < fluffyFoliage;
			});

			if (flatSurface != 0) selection.RemoveAll(o => {
				int categoryCount, categoryMatches;
				o.tank.CountReqHowMany(AnimalStats.LikesFlatSurface.CountLikes, AnimalStats.LikesFlatSurface.CountHowMany, out categoryCount, out categoryMatches);
				return categoryMatches < flatSurface;
			});

			if (verticalSurface != 0) selection.RemoveAll(o => {
				int categoryCount, categoryMatches;
				o.tank.CountReqHowMany(AnimalStats.LikesVerticalSurface.CountLikes, AnimalStats.LikesVerticalSurface.CountHowMany, out categoryCount, out categoryMatches);
				return categoryMatches < verticalSurface;
			});

			if (noEquipmentConnected) {
				// Drops tanks where HostedObjectSatisfied reports a hosted chemistry object that
				// is itself externally hosted.
				selection.RemoveAll(o => o.hosting.HostedObjectSatisfied(child => child.HasSpec("chemistry") && child.hosting != null && child.hosting.IsExternallyHosted()));
			}
			
			if (guestsCantAccess) selection.RemoveAll(o => o.tank.GuestCanAccess());

			// skimming is a ceiling: tanks whose pool value exceeds it are dropped.
			if (skimming != 0) selection.RemoveAll(o => o.model.systemManager.GetPoolByNodeObject(o).skimming > skimming);

			if (openSpace != 0) selection.RemoveAll(o => !AnimalStats.OpenSpace.IsOpenSpaceHost(o, openSpace));

			if (land != 0) selection.RemoveAll(o => o.GetSpec().tank.GetLandCapacity(model) < land);


			// last marks the final hostsMany entry when pointValues is absent. That entry records
			// a per-tank count for progress instead of acting as a hard filter.
			bool last = false;
			// Per-tank progress figure, filled by whichever of the hostsMany, plant-chance or
			// point-value stages runs last.
			Dictionary<ObjectData, int> counts = new Dictionary<ObjectData, int>();

			if (hostsMany != null) {
				HashSet<string> specs = new HashSet<string>();

				// All of the quantities of stuff in the host must meet the qualities and also being the most of all
				// tanks that qualify
				for (int i = 0; i < hostsMany.Length; i++) {
					HostData hm = hostsMany[i];

					// When pointValues is set, last stays false, so every hostsMany entry becomes
					// a hard filter and the point values measure progress.
					if (i == hostsMany.Length - 1) {
						if (pointValues == null) last = true;
					}
					if (hm.id != null) {
						// Records each tank's matching-child count and drops only tanks with none,
						// so the best partial tank can be reported.
						if (last) {
							foreach (ObjectData o in selection) {
								counts[o] = GetObjectsHostedOn(o, hm.includeConnectedPumps)
									.Count(c => c.specId == hm.id && FulfilsCriteria(c, i));
							}
							selection.RemoveAll(o => counts[o] == 0);
						}
						else {
							// The lambdas capture the shared loop variable i, which is only safe
							// because RemoveAll and Count run immediately within this iteration.
							selection.RemoveAll(o => GetObjectsHostedOn(o, hm.includeConnectedPumps)
								.Count(c => c.specId == hm.id && FulfilsCriteria(c, i)) < hm.quantity);
						}
					}
					else if (hm.tag != null) {
						if (hm.differentSpec) {
							if (last) {
								foreach (ObjectData o in selection) {
									// specs is cleared per tank so distinct specs are counted
									// within one tank. Two tagged children of spec A and one of
									// spec B count as 2.
									specs.Clear();
									counts[o] = GetObjectsHostedOn(o, hm.includeConnectedPumps).Count(c => DifferentSpec(c, c.HasTag(hm.tag) && FulfilsCriteria(c, i), specs));
								}
								selection.RemoveAll(o => counts[o] == 0);
							}
							else {
								selection.RemoveAll(o => {
									specs.Clear();
									return GetObjectsHostedOn(o, hm.includeConnectedPumps).Count(c => DifferentSpec(c, c.HasTag(hm.tag) && FulfilsCriteria(c, i), specs)) < hm.quantity;
								});
							}
						}
						else {
							if (last) {
								foreach (ObjectData o in selection) {
									counts[o] = GetObjectsHostedOn(o, hm.includeConnectedPumps)
										.Count(c => c.HasTag(hm.tag) && FulfilsCriteria(c, i));
								}
								selection.RemoveAll(o => counts[o] == 0);
							}
							else {
								selection.RemoveAll(o => GetObjectsHostedOn(o, hm.includeConnectedPumps)
									.Count(c => c.HasTag(hm.tag) && FulfilsCriteria(c, i)) < hm.quantity);
							}
						}
					}
					else {
						// An entry with neither id nor tag makes the whole objective report
						// complete.
						Debug.LogWarning("Warning: Objective 'tank.hostsMany' conditions need either an id or tag to check tank contents effectively.");
						return true;
					}
				}

				if (selection.Count == 0) {
					// Unlike the rest, we don't want partial progress on multi-host goals to count as progress.
					this.changed = this.changed || this.howMany != 0;
					this.howMany = 0;
					return false;
				}

				if (pointValues == null && !plantDestructionChanceZero) {
					// Sorts by descending count so selection[0] is the best tank. Counts 3 and 5
					// against a final quantity of 4 give howMany 5 and completion.
					selection = selection.OrderBy(o => -counts[o]).ToList();
					this.changed = this.changed || !(this.howMany == counts[selection[0]]);
					this.howMany = counts[selection[0]];
					return this.howMany >= hostsMany[hostsMany.Length - 1].quantity;
				}
			}

			// Here counts hold each tank's plant death chance as an int, and the lowest is
			// reported.
			if (plantDestructionChanceZero) {
				foreach (ObjectData o in selection) {
					counts[o] = AnimalStats.PlantDestroyer.CalculatePlantDeathChanceHost(o);
				}
				// Tank with the lowest chance still has some
				if (selection.Count > 0) {
					selection = selection.OrderBy(o => counts[o]).ToList();
					this.changed = this.changed || !(this.howMany == counts[selection[0]]);
					this.howMany = counts[selection[0]];
					// Complete once the best tank's chance is zero or below; with no tanks left it
					// returns false and howMany keeps its previous value.
					return this.howMany <= 0;
				}
				return false;
			}

			// Every point value except the last is a hard minimum on the tank's rounded point
			// sums. The last one records each tank's sum, and the highest is compared with its
			// value.
			if (pointValues != null) {
				// With a single entry, index 0 is already last, so no tank is filtered and only
				// the best sum counts.
				last = false;
				for (int i = 0; i < pointValues.Length; i++) {
					if (i == pointValues.Length - 1) {
						last = true;
					}
					if (last) {
						foreach (ObjectData o in selection) {
							counts[o] = Mathf.RoundToInt(o.pointGenerator.GetPointSums()[pointValues[i].type]);
						}
					}
					else {
						selection.RemoveAll(o => Mathf.RoundToInt(o.pointGenerator.GetPointSums()[pointValues[i].type]) < pointValues[i].value);
					}
				}
				if (selection.Count > 0) {
					selection = selection.OrderBy(o => -counts[o]).ToList();
					this.changed = this.changed || !(this.howMany == counts[selection[0]]);
					this.howMany = counts[selection[0]];
					return this.howMany >= pointValues[pointValues.Length - 1].value;
				}
				return false;
			}

			// With no counted requirement, progress shows 0 and completion only needs one tank to
			// pass the filters.
			changed = changed || this.howMany != 0;
			this.howMany = 0;
			return selection.Count > 0;
		}

		/// <summary>
		/// With includeConnectedPumps, adds children hosted on pumps in the same pool that report
		/// being connected to this tank. The tank's own list is copied first so AddRange never
		/// alters the list GetObjectsHostedOnMe returned.
		/// </summary>
		private IEnumerable<ObjectData> GetObjectsHostedOn(ObjectData o, bool includeConnectedPumps) {
			if (includeConnectedPumps) {
				List<ObjectData> things = new List<ObjectData>(o.hosting.GetObjectsHostedOnMe());
				foreach (SystemNode node in o.model.systemManager.GetPoolByNodeObject(o).nodeObjects) {
					if (node.mainObject.pump != null && node.mainObject.pump.IsConnectedTo(o)) {
						things.AddRange(node.mainObject.hosting.GetObjectsHostedOnMe());
					}
				}
				return things;
			}

			return o.hosting.GetObjectsHostedOnMe();
		}

		/// <summary>
		/// Evaluates every set flag of hostsMany[i] without stopping early. A child with no animal
		/// fails any animal-based flag, and all set flags must hold.
		/// </summary>
		private bool FulfilsCriteria(ObjectData c, int i) {
			bool fulfils = true;
			if (hostsMany[i].requirementsMet && !c.Get<bool>(Events.IsAllRequirementsMet)) {
				fulfils = false;
			}
			if (hostsMany[i].animalSizeAtLeast != 0) {
				if (c.animal == null || c.animal.size < hostsMany[i].animalSizeAtLeast) {
					fulfils = false;
				}
			}
			if (hostsMany[i].fullyGrown) {
				if (c.animal == null || !c.animal.IsFullyGrown()) {
					fulfils = false;
				}
			}
			if (hostsMany[i].eats != null) {
				if (c.animal == null || c.animal.GetFoodType() != hostsMany[i].eats) {
					fulfils = false;
				}
			}
			if (hostsMany[i].shoaler) {
				if (c.animal == null || c.animal.GetAnimalStats().shoaler == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].wimp) {
				if (c.animal == null || c.animal.GetAnimalStats().wimp == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].activeSwimmer) {
				if (c.animal == null || c.animal.GetAnimalStats().activeSwimmer == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].greedy) {
				if (c.animal == null || c.animal.GetAnimalStats().greedy == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].armored) {
				if (c.animal == null || c.animal.GetAnimalStats().armored == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].bully) {
				if (c.animal == null || c.animal.GetAnimalStats().bully == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].scavenger) {
				if (c.animal == null || c.animal.GetAnimalStats().scavenger == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].plantLover) {
				if (c.animal == null || c.animal.GetAnimalStats().likesPlants == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].rockLover) {
				if (c.animal == null || c.animal.GetAnimalStats().likesRocks == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].caveLover) {
				if (c.animal == null || c.animal.GetAnimalStats().likesCave == null) {
					fulfils = false;
				}
			}
			if (hostsMany[i].nonImmobile && c.immobile != null) {
				fulfils = false;
			}
			if (hostsMany[i].autofeederType != null) {
				if (c.autofeeder == null || c.autofeeder.foodType != hostsMany[i].autofeederType) {
					fulfils = false;
				}
			}

			return fulfils;
		}

		/// <summary>
		/// Returns true only the first time a qualifying child's spec appears, recording the spec
		/// in the caller's set, so Count yields distinct specs.
		/// </summary>
		private bool DifferentSpec(ObjectData c, bool fulfils, HashSet<string> specs) {
			if (fulfils && !specs.Contains(c.specId)) {
				specs.Add(c.specId);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Always appends 16 entries in fixed slots: progress, four goal slots, sizeM, sizeN,
		/// isSpec name, an empty slot, volume, two decoration slots, openSpace, plant-chance text,
		/// land and light; unset values become empty strings.
		/// </summary>
		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity is progress

			if (pointValues != null) {
				insertList.Add(Mathf.RoundToInt(pointValues[pointValues.Length - 1].value).ToString());
				// Point type name in lower case.
				insertList.Add(pointValues[pointValues.Length - 1].type.ToString().ToLowerInvariant());
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
			}
			else if (hostsMany != null) {
				// last condition is considered to be what the player sees
				insertList.Add(hostsMany[hostsMany.Length - 1].quantity.ToString());
				if (hostsMany[hostsMany.Length - 1].insertOverride != null) {
					insertList.Add(SS.Get(hostsMany[hostsMany.Length - 1].insertOverride));
				}
				else if (hostsMany[hostsMany.Length - 1].id != null) {
					insertList.Add(SS.Get(hostsMany[hostsMany.Length - 1].id));
				}
				else {
					// Used when the final entry has neither an insertOverride nor an id.
					insertList.Add(SS.Get(hostsMany[hostsMany.Length - 1].tag));
				}

				if (hostsMany[hostsMany.Length - 1].differentSpec) {
					insertList.Add(SS.Get("different"));
					insertList.Add(SS.Get("differentStart"));
				}
				else {
					insertList.Add(string.Empty);
					insertList.Add(string.Empty);
				}
			}
			else {
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
			}


			if (sizeM != 0) {
				insertList.Add(sizeM.ToString());
			}
			else {
				insertList.Add(string.Empty);
			}
			if (sizeN != 0) {
				insertList.Add(sizeN.ToString());
			}
			else {
				insertList.Add(string.Empty);
			}

			if (isSpec != null) {
				insertList.Add(SS.Get(isSpec));
			}
			else {
				insertList.Add(string.Empty);
			}

			insertList.Add(string.Empty);

			if (volume != 0) {
				insertList.Add(volume.ToString());
			}
			else {
				insertList.Add(string.Empty);
			}

			// Only the first non-zero decoration category in this order is shown, even if several
			// are configured.
			if (rock != 0) {
				insertList.Add(rock.ToString());
				insertList.Add("rock");
			}
			else if (plant != 0) {
				insertList.Add(plant.ToString());
				insertList.Add("plant");
			}
			else if (cave != 0) {
				insertList.Add(cave.ToString());
				insertList.Add("cave");
			}
			else if (floatingCover != 0) {
				insertList.Add(floatingCover.ToString());
				insertList.Add("floatingCover");
			}
			else if (bogwood != 0) {
				insertList.Add(bogwood.ToString());
				insertList.Add("bogwood");
			}
			else if (fluffyFoliage != 0) {
				insertList.Add(fluffyFoliage.ToString());
				insertList.Add("fluffyFoliage");
			}
			else if (flatSurface != 0) {
				insertList.Add(flatSurface.ToString());
				insertList.Add("flatSurface");
			}
			else if (verticalSurface != 0) {
				insertList.Add(verticalSurface.ToString());
				insertList.Add("verticalSurface");
			}
			else {
				insertList.Add(string.Empty);
				insertList.Add(string.Empty);
			}

			if (openSpace != 0) {
				insertList.Add(openSpace.ToString());
			}
			else {
				insertList.Add(string.Empty);
			}

			// The plant-chance text appears only while the best chance is still above zero.
			if (plantDestructionChanceZero && howMany > 0) {
				insertList.Add(SS.Get("plantDestructionChanceCurrently", howMany));
			}
			else {
				insertList.Add(string.Empty);
			}

			if (land != 0) {
				insertList.Add(land.ToString());
			}
			else {
				insertList.Add(string.Empty);
			}

			if (light != 0) {
				insertList.Add(light.ToString());
			}
			else {
				insertList.Add(string.Empty);
			}

			
		}
	}

	public class AquariumOpen : SubCondition {
		public bool value;

		/// <summary>
		/// Complete when the object tagged "entrance" is open; with no such object it is not.
		/// </summary>
		public override bool IsComplete(Model model) {
			ObjectData o = model.GetObjectByTag("entrance");
			if (o == null) return false;
			return o.entrance.open;
		}
	}

	/// <summary>
	/// Complete when the stored points of type id reach quantity; Prestige also counts
	/// basePrestige.
	/// </summary>
	public class HavePoints : SubCondition {
		public PointType id;
		public int quantity;

		private int howMany;

		public override bool IsComplete(Model model) {
			int value = model.playerData.resources.points[id];
			if (id == PointType.Prestige) {
				value += model.playerData.resources.basePrestige;
			}
			// Here changed is overwritten rather than OR'ed, so it reflects only the latest
			// evaluation when HasInserts reads it. The same holds in HavePrestigeFromSource, Bred,
			// HaveMoney and HaveDailyRevenue.
			changed = !(howMany == value);
			howMany = value;
			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity is progress
			insertList.Add(quantity.ToString());
			insertList.Add(ResourceData.nameByPointType[id]);
		}
	}

	/// <summary>
	/// Sums prestige earned by the point generators of selected objects. Only a tank criterion
	/// exists, optionally narrowed by pool salinity.
	/// </summary>
	public class HavePrestigeFromSource : SubCondition {
		/// <summary>
		/// Inside this class, the name Tank refers to this nested criterion, not Condition.Tank.
		/// </summary>
		public class Tank {
			public string salinity;
		}
		public Tank tank;
		public int quantity;

		private int howMany;

		public override bool IsComplete(Model model) {
			IEnumerable<ObjectData> select = null;
			if (tank != null) {
				select = model.CycleObjects().Where(o => o.tank != null);
				if (tank.salinity != null) {
					select = select.Where(o => model.systemManager.GetPoolByNodeObject(o).waterType == (tank.salinity == "saltwater" ? null : tank.salinity));
				}
			}
			// Without a tank criterion the objective logs and never completes.
			if (select == null) {
				Debug.LogWarning("Error: no criteria set for HavePrestigeFromSource condition.");
				return false;
			}
			int value = model.playerData.prestigeList.GetPrestigeFromPointGenerators(select);
			changed = !(howMany == value);
			howMany = value;
			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString());
			insertList.Add(quantity.ToString());
		}
	}

	/// <summary>
	/// Counts auto-breeding parent records for spec id that have a nonzero parentA.
	/// </summary>
	public class Bred : SubCondition {
		public string id; // auto breeding spec
		public int quantity;

		private int howMany;

		public override bool IsComplete(Model model) {
			// Exits before counting, leaving howMany and changed untouched, when breeding is not
			// present.
			if (!model.IsBreedingPresent() || model.playerData.breedingManager == null) return false;
			int value = model.playerData.autoBreedingManager.parents.Where(pd => pd.autoSpec == id && pd.parentA != 0).Count();
			changed = !(howMany == value);
			howMany = value;
			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity is progress
			insertList.Add(quantity.ToString());
			insertList.Add(SS.Get(id));
		}
	}

	public class CompleteTrade : SubCondition {
		public string id;

		public override bool IsComplete(Model model) {
			// Completion is decided entirely by the log manager's record for this trade id.
			return model.playerData.logManager.IsTradeComplete(id);
		}
	}

	public class HaveMoney : SubCondition {
		public int quantity;

		private int howMany;

		public override bool IsComplete(Model model) {
			int value = model.playerData.resources.money;
			changed = !(howMany == value);
			howMany = value;
			return howMany >= quantity;
		}
		

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity is progress
			insertList.Add(quantity.ToString());
		}
	}

	public class HaveDailyRevenue : SubCondition {
		public int quantity;

		private int howMany;

		public override bool IsComplete(Model model) {
			// Progress is the latest operating profit, so it can drop as well as rise.
			int value = model.playerData.resources.GetLatestOperatingProfit();
			changed = !(howMany == value);
			howMany = value;
			return howMany >= quantity;
		}


		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity is progress
			insertList.Add(quantity.ToString());
		}
	}

	/// <summary>
	/// Sums the point type across every point generator. Each sum is rounded before adding, so 2.4
	/// and 2.4 total 4, not 5.
	/// </summary>
	public class CombinedPointValue : SubCondition {
		public PointType id;
		public int quantity;

		private int lastValue;

		public override bool IsComplete(Model model) {
			int total = 0;
			foreach (ObjectData o in model.GetObjectsByHasSpec("pointGenerator")) {
				total += Mathf.RoundToInt(o.pointGenerator.GetPointSums()[id]);
			}
			changed = changed || !(lastValue == total);
			lastValue = total;
			return lastValue >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(lastValue.ToString()); // between lastValue and quantity is progress
			insertList.Add(quantity.ToString());
			insertList.Add(ResourceData.nameByPointType[id]);
		}
	}

	public class TankPointValue : SubCondition {
		public PointType id;
		public int quantity;

		private int howMany;

		public string specId;

		/// <summary>
		/// Tracks the highest rounded point sum of a single generator, optionally only those whose
		/// modified id equals specId. Starting at 0, negative sums are reported as 0.
		/// </summary>
		public override bool IsComplete(Model model) {
			int highest = 0;
			foreach (ObjectData o in model.CycleObjects()
				.Where(o => o.pointGenerator != null && (specId == null || o.GetModifiedId() == specId))) {
				highest = Mathf.Max(Mathf.RoundToInt(o.pointGenerator.GetPointSums()[id]), highest);
			}
			changed = changed || !(highest == howMany);
			howMany = highest;
			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity is progress
			insertList.Add(quantity.ToString());
			insertList.Add(ResourceData.nameByPointType[id]);
			if (specId != null) insertList.Add(SS.Get(specId));
			else insertList.Add(string.Empty);
		}
	}

	public class PointIncome : SubCondition {
		public PointType type;
		public int quantity;

		private int howMany;

		/// <summary>
		/// Compares the estimated income for the point type with quantity.
		/// </summary>
		public override bool IsComplete(Model model) {
			int value = model.playerData.resources.GetEstimatedIncome(type);
			changed = changed || !(value == howMany);
			howMany = value;
			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity is progress
			insertList.Add(quantity.ToString());
			insertList.Add(ResourceData.nameByPointType[type]);
		}
	}

	public class UnlockSpec : SubCondition {
		public string id;
		public string tag;
		public int quantity;
		public bool earnsScience;
		public bool armored;

		/// <summary>
		/// An id checks only whether that one spec is unlocked and ignores quantity and the
		/// filters. A tag counts unlocked specs passing the filters, and with neither the objective
		/// counts as met.
		/// </summary>
		public override bool IsComplete(Model model) {
			List<ObjectSpec> selection = null;

			// select objects we're checking for the conditions
			if (id != null) {
				return model.playerData.unlockableManager.IsUnlocked(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[id]);
			}
			else if (tag != null) {
				selection = model.playerData.unlockableManager.GetUnlockedSpecsByTag(tag);
			}
			else {
				Debug.LogWarning("Warning: Objective 'Unlock' conditions need either an id or tag to select objects.");
				return true;
			}


			if (earnsScience) {
				selection.RemoveAll(o => {
					AnimalStats stats = o.Get<AnimalStats>(Events.GetAnimalStats);
					return stats == null || stats.science == null;
				});
			}

			if (armored) {
				selection.RemoveAll(o => {
					if (o.animal == null) return true;
					AnimalStats stats = o.Get<AnimalStats>(Events.GetAnimalStats);
					return stats == null || stats.armored == null;
				});
			}

			if (selection.Count < quantity) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Shows the spec's modified id name for an id, otherwise the tag name.
		/// </summary>
		public override void AddInserts(List<string> insertList, Model model) {
			if (id != null) {
				insertList.Add(SS.Get(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[id].GetModifiedId()));
			}
			else {
				insertList.Add(SS.Get(tag));
			}
		}
	}

	public class Researching : SubCondition {
		public PointType id;

		public override bool IsComplete(Model model) {
			// True only when research of this point type has a non-null current entry.
			return model.playerData.unlockableManager.currentResearch.ContainsKey(id) && model.playerData.unlockableManager.currentResearch[id] != null;
		}
	}

	public class Rank : SubCondition {
		public int value;

		int howMany;

		/// <summary>
		/// Progress shows the current prestige rating, while completion uses rankNumber + 1 against
		/// value.
		/// </summary>
		public override bool IsComplete(Model model) {
			int prestige = model.playerData.resources.GetCurrentPrestigeRating();
			changed = changed || !(howMany == prestige);
			howMany = prestige;

			return (model.playerData.resources.rankNumber + 1 >= value);
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString());
			// Indexes ranks at value - 2, so value must be at least 2; value 3 reads
			// ranks[1].nextRankAt.
			insertList.Add(model.gameParameters.ranks[value - 2].nextRankAt.ToString());
			insertList.Add(value.ToString());
		}
	}

	/// <summary>
	/// These tutorial checks mirror a flag that the scenario data sets when the player performs the
	/// action.
	/// </summary>
	public class HoverDone : SubCondition {
		public override bool IsComplete(Model model) {
			return model.playerData.scenario.didHover;
		}
	}

	public class PanDone : SubCondition {
		public override bool IsComplete(Model model) {
			return model.playerData.scenario.didPan;
		}
	}

	public class OrbitDone : SubCondition {
		public override bool IsComplete(Model model) {
			return model.playerData.scenario.didOrbit;
		}
	}

	public class ZoomDone : SubCondition {
		public override bool IsComplete(Model model) {
			return model.playerData.scenario.didZoom;
		}
	}

	public class HomeDone : SubCondition {
		public override bool IsComplete(Model model) {
			return model.playerData.scenario.didHome;
		}
	}

	public class MoveDone : SubCondition {
		public override bool IsComplete(Model model) {
			return model.playerData.scenario.didMove;
		}
	}

	public class PauseDone : SubCondition {
		public override bool IsComplete(Model model) {
			// Only a pause with no forced pauses pending counts.
			return model.isPaused && model.dateAndTimeData.forcedPauses.Count == 0;
		}
	}

	public class AnimalHungry : SubCondition {
		public override bool IsComplete(Model model) {
			// True as soon as any animal has gone one or more days without being fed.
			foreach (ObjectData o in model.GetObjectsByHasSpec("animal")) {
				if (o.animal.daysWithoutBeingFed > 0) return true;
			}
			return false;
		}
	}

	public class TicksSinceSectionStarted : SubCondition {
		public int value;
		public string sectionId;

		public override bool IsComplete(Model model) {
			// A start tick of 0 or less means the section has not started. Started at 100 with
			// value 120, it completes from tick 220.
			if (model.playerData.scenario.sectionById[sectionId].startedOnTick <= 0) return false;
			if (model.dateAndTimeData.dayTick.ToTicks() - model.playerData.scenario.sectionById[sectionId].startedOnTick < value) {
				return false;
			}
			return true;
		}
	}

	public class TicksSinceSectionFinished : SubCondition {
		public int value;
		public string sectionId;

		public override bool IsComplete(Model model) {
			// Same as above, measured from the section's finish tick.
			if (model.playerData.scenario.sectionById[sectionId].finishedOnTick <= 0) return false;
			if (model.dateAndTimeData.dayTick.ToTicks() - model.playerData.scenario.sectionById[sectionId].finishedOnTick < value) {
				return false;
			}
			return true;
		}
	}

	public class RealTimeSinceSectionStarted : SubCondition {
		public int value;
		public string sectionId;

		public override bool IsComplete(Model model) {
			// Measured in real seconds from the section's start; a start second of 0 or less means
			// not started.
			return (model.playerData.scenario.sectionById[sectionId].startedOnSecond > 0
				&& model.realSeconds - model.playerData.scenario.sectionById[sectionId].startedOnSecond >= value);

		}
	}

	public class Timer : SubCondition {
		public int ticksRemaining;

		/// <summary>
		/// Not saved, so it starts at 0 after loading.
		/// </summary>
		[JsonIgnore]
		public int lastTick;

		/// <summary>
		/// Counts ticksRemaining down by the ticks elapsed since the previous call. From lastTick
		/// 1000 to tick 1030 it drops by 30. A jump of more than 90 ticks only moves lastTick, and
		/// a non-positive delta changes nothing.
		/// </summary>
		public override bool IsComplete(Model model) {
			int tick = model.dateAndTimeData.dayTick.ToTicks();
			int delta = tick - lastTick;
			if (delta > 90) {
				lastTick = tick;
			}
			else if (delta > 0) {
				ticksRemaining -= delta;
				lastTick = tick;
				changed = true;
			}

			return ticksRemaining <= 0;
		}

		/// <summary>
		/// Integer-divides ticksRemaining by 60 and formats the result as minutes and seconds from
		/// a zero DateTime: 150 gives "00:02". Minutes wrap at an hour.
		/// </summary>
		public override void AddInserts(List<string> insertList, Model model) {
			DateTime d = new DateTime();
			if (ticksRemaining > 0) d = d.AddSeconds(ticksRemaining / 60);
			insertList.Add(d.ToString("mm:ss"));
		}
	}
	public class ObjectivesComplete : SubCondition {
		public int value;
		public bool lessThanOrEqual;

		/// <summary>
		/// Counts completed objectives in the section attached by Load, so it depends on that
		/// section being present.
		/// </summary>
		public override bool IsComplete(Model model) {
			if (lessThanOrEqual) return section.GetObjectivesComplete(model) <= value;
			return section.GetObjectivesComplete(model) >= value;
		}
	}

	public class ItemSold : SubCondition {
		public int quantity;
		public string id;
		private int howMany;

		public override bool IsComplete(Model model) {
			// Reads the running counter stored under "sold_" plus the item id in the player
			// values.
			int value = model.playerData.values["sold_" + id];
			changed = changed || !(value == howMany);
			howMany = value;
			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity is progress
			insertList.Add(quantity.ToString());
		}
	}

	public class ItemDailySold : SubCondition {
		public int quantity;
		public string id;
		private int howMany;

		public override bool IsComplete(Model model) {
			// Same as ItemSold but reads the "sold_daily_" counter.
			int value = model.playerData.values["sold_daily_" + id];
			changed = changed || !(value == howMany);
			howMany = value;
			return howMany >= quantity;
		}

		public override void AddInserts(List<string> insertList, Model model) {
			insertList.Add(howMany.ToString()); // between lastValue and quantity
			insertList.Add(quantity.ToString());
			insertList.Add(SS.Get(id));
		}
	}

	public class UI : SubCondition {
		public bool staffManageTabOpen;
		private bool staffManageTabOpenValue;

		/// <summary>
		/// Returns the cached field, which holds whatever the RenderThread.Do callback last wrote;
		/// it starts false. Without staffManageTabOpen set, the objective counts as met.
		/// </summary>
		public override bool IsComplete(Model model) {
			if (staffManageTabOpen) {
				RenderThread.Do(() => {
					if (SingletonPrefab<Backbone>.instance.gameUI != null) {
						staffManageTabOpenValue = SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.IsManageTabOpen();
					}
				});
				return staffManageTabOpenValue;
			}

			return true;
		}
	}

	public class Tool : SubCondition {
		public bool zoneTool;
		private bool zoneToolValue;

		/// <summary>
		/// Same pattern as UI: the cached field reports whether the current control tool is the
		/// zone tool.
		/// </summary>
		public override bool IsComplete(Model model) {
			if (zoneTool) {
				RenderThread.Do(() => {
					if (SingletonPrefab<Backbone>.instance.control != null) {
						zoneToolValue = SingletonPrefab<Backbone>.instance.control.currentTool == ZoneTool.instance;
					}
				});
				return zoneToolValue;
			}

			return true;
		}
	}

	public class Zones : SubCondition {
		public bool zoneCreated;
		public bool zoneAddedTo;
		public bool zoneSubtractedFrom;
		public bool zoneRenamed;
		public bool zoneAssignedTo;
		public bool zoneDeleted;
		public int zonesAtStart;
		public int maxZones;

		public int totalSquares;
		public int maxSquares;
		public string[] names;

		public override bool IsComplete(Model model) {
			// Assumes only one of them set
			if (zoneCreated) {
				if (zonesAtStart == 0) zonesAtStart = model.playerData.zoneManager.GetNumbersOfZones();
				return model.playerData.zoneManager.GetNumbersOfZones() > zonesAtStart;
			}
			else if (zoneAddedTo) {
				// The baseline stores total + 1 so a zero total still leaves a nonzero marker.
				// From 0 squares the baseline is 1, and reaching 4 squares gives 5 > 1, so it
				// completes.
				if (totalSquares == 0) totalSquares = model.playerData.zoneManager.GetTotalSquares() + 1;
				return model.playerData.zoneManager.GetTotalSquares() + 1 > totalSquares;
			}
			else if (zoneSubtractedFrom) {
				// Complete when the square total falls below the last recorded value; otherwise
				// the current total becomes the new reference.
				int newSquares = model.playerData.zoneManager.GetTotalSquares();
				if (newSquares < maxSquares) return true;
				maxSquares = newSquares;
				return false;
			}
			else if (zoneRenamed) {
				// Takes a snapshot of zone names, re-taken whenever the count differs. Complete
				// when the count matches but any name or position differs.
				string[] zoneNames = model.playerData.zoneManager.GetZoneNames();
				if (names == null || names.Length != zoneNames.Length) {
					names = zoneNames;
					return false;
				}
				return !names.SequenceEqual(zoneNames);
			}
			else if (zoneAssignedTo) {
				return (model.playerData.staffManager.GetNumberStaffAssignedToZones() > 0);
			}
			else if (zoneDeleted) {
				// Like zoneSubtractedFrom, using the zone count.
				int newZones = model.playerData.zoneManager.GetNumbersOfZones();
				if (newZones < maxZones) return true;
				maxZones = newZones;
				return false;
			}

			// With no flag set the objective counts as met.
			return true;
		}
	}

	/// <summary>
	/// Scans public fields by reflection and adopts the first SubCondition found, attaching the
	/// section. If none is set, condition stays null.
	/// </summary>
	public void Load(ScenarioSection section) {
		foreach (FieldInfo f in GetType().GetFields()) {
			if (f.GetValue(this) is SubCondition sc) {
				condition = sc;
				condition.section = section; // gets json ignored on save
				if (section == null && condition.GetType() == typeof(ObjectivesComplete)) {
					Debug.LogWarning("Warning: condition is ObjectivesComplete but doesn't have a scenario attached. Is it in the Global Triggers section?");
				}
				return;
			}
		}
	}

	internal bool IsComplete(Model model) {
		// Delegates to the loaded sub-condition.
		return condition.IsComplete(model);
	}

	/// <summary>
	/// ORs the sub-condition's changed flag into the caller's accumulator, then clears it so each
	/// change is reported once. Returns whether this condition supplies inserts.
	/// </summary>
	internal bool HasInserts(ref bool changed) {
		changed |= condition.changed;
		condition.changed = false;
		return condition.insert;
	}

	internal void AddInserts(List<string> insertList, Model model) {
		// A Condition that never loaded a sub-condition, or whose insert is false, adds nothing.
		if (condition != null && condition.insert) {
			condition.AddInserts(insertList, model);
		}
	}

	/// <summary>
	/// Two unloaded Conditions are equal. Otherwise equality follows the loaded sub-conditions' own
	/// Equals.
	/// </summary>
	public bool Equals(Condition other) {
		if (other == null) return false;
		if (condition == null) return (other.condition == null);
		return condition.Equals(other.condition);
	}

	public override int GetHashCode() {
		// Reads the loaded sub-condition's hash, so it relies on Load having set one.
		return condition.GetHashCode();
	}

	public override bool Equals(System.Object obj) {
		return Equals(obj as Condition);
	}
}
