using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How guests' views turn into prestige. Each kind of animal or aquascaping that a guest sees in a
/// tank may please them, with a chance that grows with its size and with how many of the same
/// kind share the tank, for the kind's prestige value; unhealthy animals may upset them. A guest's
/// SeenHistory makes repeated sightings of a kind less and less likely to please. The attraction's
/// own thoughts (talks, posters, feeding shows) come from its AddPrestigeData handlers.
/// </summary>
public static class PrestigeCalculator {
    // A single animal of this size has an even chance of pleasing a guest.
    const float HalfChanceSize = 20f;
    // n of the same kind together count as n^0.75 of one, e.g. 16 small fish as 8 of them.
    const float SameKindPower = 0.75f;
    // What one upsetting sight costs.
    const int UnhappyThoughtValue = -1;

    /// <summary>
    /// The percent chance that a guest is pleased by a kind of size `size` (cm, or the equivalent
    /// size of aquascaping), `numberOfSameKind` of which share the tank. Kinds that dislike their
    /// own kind count as one, since a crowd of them is not meant to be kept. For example one 20cm
    /// fish gives 50, one 2cm fish 9 and ten 2cm fish 36.
    /// </summary>
    public static int GetPrestigeChance(int size, int numberOfSameKind, bool dislikesOwnKind = false, float multiplier = 1f) {
        int n = dislikesOwnKind ? 1 : Mathf.Max(1, numberOfSameKind);
        float equivalentSize = Mathf.Max(0, size) * Mathf.Pow(n, SameKindPower);
        float chance = 100f * equivalentSize / (equivalentSize + HalfChanceSize) * multiplier;
        return Mathf.Clamp(Mathf.RoundToInt(chance), 0, 100);
    }

    /// <summary>
    /// The percent chance that a guest is upset by this animal's poor health: none at or above the
    /// game's negative-prestige health (0.8 of full), rising linearly to the full
    /// negative-prestige chance at zero health. An animal outside a tank upsets nobody.
    /// </summary>
    public static int GetNegativePrestigeChance(ObjectData o) {
        if (o.animal == null || o.hosting == null || o.hosting.hostObject == null) {
            return 0;
        }
        float cutoff = o.model.gameParameters.GetNegPrestigeHealth();
        float health = o.animal.GetPercentageHealth();
        if (cutoff <= 0f || health >= cutoff) {
            return 0;
        }
        float chance = o.model.gameParameters.GetNegPrestigeHealthChance() * (cutoff - health) / cutoff;
        return Mathf.Clamp(Mathf.RoundToInt(chance), 0, 100);
    }

    /// <summary>
    /// The thoughts a guest has on viewing a point generator. The guest's seen history is updated.
    /// Chances are scaled by the game's guest difficulty.
    /// </summary>
    public static List<PrestigeData> GetPrestigeData(ObjectData attraction, ObjectData guest) {
        var list = new List<PrestigeData>();
        if (guest.guest.seen == null) {
            guest.guest.seen = new SeenHistory();
        }

        // The attraction's own thoughts first: talks, posters, feeding shows.
        attraction.Do<List<PrestigeData>, ObjectData>(Events.AddPrestigeData, list, guest);

        if (attraction.hosting == null) {
            return list;
        }
        var hosted = attraction.hosting.GetObjectsHostedOnMe();
        if (hosted == null) {
            return list;
        }

        // Animals and aquascaping grouped by kind (hybrid versions apart), in the order hosted.
        var order = new List<string>();
        var groups = new Dictionary<string, List<ObjectData>>();
        foreach (var child in hosted) {
            if (child.animal == null && child.aquascaping == null) {
                continue;
            }
            string versionId = GetVersionId(child);
            List<ObjectData> group;
            if (!groups.TryGetValue(versionId, out group)) {
                group = new List<ObjectData>();
                groups[versionId] = group;
                order.Add(versionId);
            }
            group.Add(child);
        }

        foreach (var versionId in order) {
            AddKindThoughts(list, groups[versionId], versionId, attraction, guest);
        }
        return list;
    }

    static void AddKindThoughts(List<PrestigeData> list, List<ObjectData> group, string versionId, ObjectData attraction, ObjectData guest) {
        Model model = guest.model;
        SeenHistory seen = guest.guest.seen;
        ObjectData first = group[0];
        string kindId = GetKindId(first);

        // The kind's best prestige value and enjoy chance, and its worst dislike chance.
        int value = 0;
        int enjoyChance = 0;
        int dislikeChance = 0;
        foreach (var member in group) {
            var stats = member.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats != null && stats.prestige != null) {
                value = Mathf.Max(value, stats.prestige.value);
            }
            enjoyChance = Mathf.Max(enjoyChance, member.Get<int>(Events.PrestigeEnjoyChance));
            dislikeChance = Mathf.Max(dislikeChance, member.Get<int>(Events.PrestigeDislikeChance));
        }

        string name = first.Get<string>(Events.GetSpecDisplayName);
        if (name == null) {
            name = SS.Get(first.GetModifiedId());
        }

        int timesSeen;
        seen.unique.TryGetValue(kindId, out timesSeen);

        if (value > 0) {
            int chance = model.gameParameters.GetPosPrestigeChance(enjoyChance);
            if (versionId != kindId && timesSeen > 0 && !seen.unique.ContainsKey(versionId)) {
                // A new colour version of a kind already seen pleases on its own terms, once.
                ObjectSpec spec = first.GetSpec();
                string thoughtCode = spec.Get<string>(EventsSpec.GetExtraVersionThoughtCode);
                if (thoughtCode != null && Roll(model, chance)) {
                    list.Add(new PrestigeData(spec.Get<int>(EventsSpec.GetExtraVersionPrestigeValue), SS.Get(thoughtCode, name), attraction, guest));
                }
            } else if (Roll(model, Mathf.RoundToInt(chance / (float)(timesSeen + 1)))) {
                // Interest falls with each sighting: the n-th rolls at the chance divided by n.
                list.Add(new PrestigeData(value, GetEnjoyThought(first, name), attraction, guest));
            }
        }

        seen.unique[kindId] = timesSeen + 1;
        if (versionId != kindId) {
            int versionSeen;
            seen.unique.TryGetValue(versionId, out versionSeen);
            seen.unique[versionId] = versionSeen + 1;
        }

        if (Roll(model, model.gameParameters.GetNegPrestigeChance(dislikeChance))) {
            list.Add(new PrestigeData(UnhappyThoughtValue, SS.Get("unhealthyAnimalThought", name), attraction, guest));
        }
    }

    /// <summary>
    /// Aquascaping with a unique thought code shares it as its kind, so such pieces count as one
    /// sight wherever they stand; otherwise the kind is the (modified) spec id.
    /// </summary>
    static string GetKindId(ObjectData o) {
        if (o.animal == null) {
            string code = GetUniqueThoughtCode(o);
            if (code != null) {
                return code;
            }
        }
        return o.GetModifiedId();
    }

    /// <summary>
    /// Hybrids of one kind differ in their display id (hue and pattern); others are their kind.
    /// </summary>
    static string GetVersionId(ObjectData o) {
        if (o.animal != null) {
            return o.animal.GetNameId();
        }
        return GetKindId(o);
    }

    static string GetUniqueThoughtCode(ObjectData o) {
        return o.GetSpec().Get<Model, string>(EventsSpec.GetUniqueThoughtCode, o.model);
    }

    static string GetEnjoyThought(ObjectData o, string name) {
        if (o.animal != null) {
            return SS.Get("enjoyedAnimalThought", name);
        }
        string code = GetUniqueThoughtCode(o);
        return SS.Get(code ?? "enjoyedAquascapingThought", name);
    }

    /// <summary>
    /// True with the given percent chance; no random number is drawn for a chance of 0.
    /// </summary>
    static bool Roll(Model model, int chance) {
        return chance > 0 && model.RandomRange(0, 100) < chance;
    }
}
