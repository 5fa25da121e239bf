/*
 * Keeps a family registry of ParentData records keyed by uid, along with a lazily built cache of
 * each parent's children, and chooses the hue and pattern of a hybrid child. PreInit must run
 * first. It stores the model and rebuilds the uid index from the loaded parents list, and nothing
 * else fills that index from saved data. AddParent registers records. SwapChildUID and
 * CopyRelationships change records and drop the cached child sets of the affected parents, so that
 * GetChildren rescans. AddHybridInfo reads the child's two parent records and rolls against
 * Parameters chances. GetIndexDifferentTo supplies a neighbouring index whenever a new hue or
 * pattern is wanted.
 */
using Breeding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BreedingManager
{
    /// <summary>
    /// Persisted list of registered records; parentByUID indexes the same objects by uid, and
    /// GetChildren scans this list.
    /// </summary>
    public List<ParentData> parents;

    private ObjectData firstToBreed;

    /// <summary>
    /// Must be called before any lookup, because parentByUID starts empty and is only filled here
    /// from the loaded list. A null list (nothing saved) becomes an empty one. Each loaded record
    /// is given the model through Init. If two entries share a uid, the later one wins in the
    /// index.
    /// </summary>
    public void PreInit(Model m)
    {
        this.m = m;
        if (parents == null)
        {
            parents = new List<Breeding.ParentData>();
        }else {
            foreach (ParentData pd in parents)
            {
                pd.Init(m);
                parentByUID[pd.uid] = pd;
            }
        }


    }

    /// <summary>
    /// Resolves a uid to a record in three steps: an existing record first, then a live object from
    /// the model, which the ObjectData overload registers. If neither exists, it returns a blank
    /// record with empty name and specId. That record is not added to parents or parentByUID, so
    /// later lookups of the uid still miss.
    /// </summary>
    internal ParentData AddParent(int uid)
    {
        if (parentByUID.TryGetValue(uid, out ParentData pd))
        {
            return pd;
        }

        // try find object with this uid
        ObjectData findObj = m.GetObjectByUID(uid);
        if(findObj != null)
        {
            return AddParent(findObj);
        }

        pd = new ParentData();
        pd.name = "";
        pd.specId = "";
        return pd;
    }
    /// <summary>
    /// Returns the existing record when the uid is already registered. Otherwise it builds one from
    /// the object and adds it to both the list and the index, keeping the two in step. o.uid is
    /// read first, so a null object throws.
    /// </summary>
    public ParentData AddParent(ObjectData o)
    {
        if (parentByUID.TryGetValue(o.uid, out ParentData pd))
        {
            
            return pd;
        }
        
        pd = new ParentData(o);
        parents.Add(pd);
        parentByUID[pd.uid] = pd;
        return pd;
    }

    /// <summary>
    /// Returns null when the uid has no record; TryGetParentData does the same lookup but reports
    /// the result as a bool.
    /// </summary>
    internal ParentData GetParentData(int uid)
    {
        if(parentByUID.TryGetValue(uid, out ParentData o))
        {
            return o;
        }

        return null;
    }
    internal bool TryGetParentData(int uid, out ParentData pd)
    {
        return parentByUID.TryGetValue(uid,out pd);
    }

    /// <summary>
    /// Only the child's record changes: mother's uid goes to parentA, father's to parentB.
    /// childrenByUID is left as it is.
    /// </summary>
    internal void RegisterRelationships(ParentData child, ParentData mother, ParentData father)
    {
        child.parentA = mother.uid;
        child.parentB = father.uid;
    }

    /// <summary>
    /// Re-keys a record when an object's uid changes; nothing happens if `from` has no record.
    /// </summary>
    internal void SwapChildUID(int from, int to)
    {
        ParentData pd = GetParentData(from);
        if(pd != null)
        {

            // Removed under the old uid before pd.uid is overwritten, since afterwards the old key
            // could no longer be named. The parents' cached child sets still hold the old uid, so
            // they are dropped below.
            parentByUID.Remove(pd.uid);
            pd.uid = to;
            parentByUID[pd.uid] = pd;
            // force children to recalc
            if (childrenByUID.ContainsKey(pd.parentA)){

                childrenByUID.Remove(pd.parentA);
            }
            if (childrenByUID.ContainsKey(pd.parentB))
            {
                childrenByUID.Remove(pd.parentB);
            }
        }
    }

    /// <summary>
    /// Gives the record for `to` the same parents as `from`. The record is fetched or created
    /// through AddParent(int), and if `to` has neither a record nor a live object, the copied
    /// parents land on an unstored record. The parents' cached child sets are then dropped so the
    /// new child shows up on the next GetChildren.
    /// </summary>
    internal void CopyRelationships(int from, int to)
    {
        ParentData pd = GetParentData(from);
        if (pd != null) {

            // copy family
            AddParent(to).CopyParentsFrom(pd);

            // force children to recalc
            if (childrenByUID.ContainsKey(pd.parentA))
            {

                childrenByUID.Remove(pd.parentA);
            }
            if (childrenByUID.ContainsKey(pd.parentB))
            {
                childrenByUID.Remove(pd.parentB);
            }
        }
        
    }



    /// <summary>
    /// uid to record index, filled by PreInit and AddParent(ObjectData) and re-keyed by
    /// SwapChildUID.
    /// </summary>
    Dictionary<int, ParentData> parentByUID = new Dictionary<int, ParentData>();

    /// <summary>
    /// Cache of parent uid to the uids of records naming it as parentA or parentB; entries are
    /// built on demand and removed to force a rescan.
    /// </summary>
    Dictionary<int, HashSet<int>> childrenByUID = new Dictionary<int, HashSet<int>>();
    /// <summary>
    /// On a cache miss, scans every record once and caches the result, including an empty set. For
    /// example, records 5 (A=1, B=2) and 6 (A=1, B=3) give GetChildren(1) = {5, 6} and
    /// GetChildren(3) = {6}. The cached set itself is returned, so changing it changes the cache.
    /// </summary>
    private HashSet<int> GetChildren(int parent)
    {
        if (childrenByUID.TryGetValue(parent, out HashSet<int> children))
        {
            return children;
        }

        children = new HashSet<int>();

        // full scan parents for children
        foreach (ParentData pd in parents)
        {
            if(pd.parentA == parent || pd.parentB == parent)
            {
                children.Add(pd.uid);
            }
        }
        childrenByUID[parent] = children;
        return children;

    }

    /// <summary>
    /// Copies the object's name and modified spec id into its record, so the record still describes
    /// it after the object leaves the model; objects without a record are ignored.
    /// </summary>
    internal void OnObjectRemoved(ObjectData o)
    {
        ParentData pd = GetParentData(o.uid) ;

        if (pd != null)
        {
            pd.name = o.name;
            pd.specId = o.GetModifiedId();
        }
    }

    private Model m;

    /// <summary>
    /// Sets childPD.hue and childPD.pattern as indices into the spec's hybridiser arrays. The child
    /// record and both parent records are used without null checks. Equal parent hues, when more
    /// than one hue exists, take the first branch. Everything else, including a single-hue spec,
    /// takes the second.
    /// </summary>
    internal void AddHybridInfo(ObjectData child, ObjectSpec spec)
    {
        
        ParentData childPD = GetParentData(child.uid);

        ParentData parentA = childPD.GetParentA();
        ParentData parentB = childPD.GetParentB();
        AnimalStats stats = spec.Get<AnimalStats>(Events.GetAnimalStats);

        int numberOfHues = stats.hybridiser.hues.Length;
        int numberOfPatterns = stats.hybridiser.patterns.Length;

        if (parentA.hue == parentB.hue && numberOfHues > 1)
        {

            if(parentA.pattern == parentB.pattern)
            {
                if(m.RandomRange(0,1f) < Parameters.values.identicalNewHueChance)
                {
                    childPD.hue = GetIndexDifferentTo(parentA.hue, parentB.hue, numberOfHues);
                    childPD.pattern = parentA.pattern;
                }else
                {
                    childPD.hue = parentA.hue;
                    childPD.pattern = parentA.pattern;
                }
            }
            else
            {
                // same hue, dif pattern
                SameColorDifPattern(childPD,parentA, parentB, numberOfPatterns);
            }
        }
        else
        {

            if (parentA.pattern == parentB.pattern)
            {
                // A single roll is compared against cumulative thresholds. For example, with
                // samePatternNewHueChance 0.1 and samePatternNewPatternChance 0.2, a roll of 0.05
                // gives a new hue, 0.25 gives a new pattern, and 0.5 inherits the pattern plus one
                // parent's hue.
                float roll = m.RandomRange(0, 1f);
                if (roll < Parameters.values.samePatternNewHueChance)
                {
                    //but new hue
                    childPD.hue = GetIndexDifferentTo(parentA.hue, parentB.hue, numberOfHues);
                    childPD.pattern = parentA.pattern;
                }
                else
                if (roll < Parameters.values.samePatternNewHueChance + Parameters.values.samePatternNewPatternChance)
                {
                    // new pattern, hue from either parent
                    childPD.pattern = GetIndexDifferentTo(parentA.pattern, parentB.pattern, numberOfPatterns);
                    if (m.CoinFlip())
                    {
                        childPD.hue = parentA.hue;
                    }
                    else
                    {
                        childPD.hue = parentB.hue;
                    }

                }
                else
                {
                    // same pattern and same hue...
                    childPD.pattern = parentA.pattern;
                    if (m.CoinFlip())
                    {
                        childPD.hue = parentA.hue;
                    }
                    else
                    {
                        childPD.hue = parentB.hue;
                    }
                }


            }
            else
            {
                // With only one hue there is nothing to vary, so only the pattern is decided.
                if (numberOfHues <= 1)
                {
                    SameColorDifPattern(childPD, parentA, parentB, numberOfPatterns);
                    return;
                }

                // dif hue and pat...
                if (m.RandomRange(0,1f) < Parameters.values.difHueAndPatternNewPatternChance)
                {
                    childPD.pattern = GetIndexDifferentTo(parentA.pattern, parentB.pattern, numberOfPatterns);

                }else
                if (m.CoinFlip())
                {
                    childPD.pattern = parentA.pattern;
                }
                else {
                    childPD.pattern = parentB.pattern;
                }

                if (m.RandomRange(0, 1f) < Parameters.values.difHueAndPatternNewHueChance)
                {
                    childPD.hue = GetIndexDifferentTo(parentA.hue, parentB.hue, numberOfHues);
                }
                else if (m.CoinFlip())
                {
                    childPD.hue = parentA.hue;
                }
                else
                {
                    childPD.hue = parentB.hue;
                }

            }
        }
    }

    /// <summary>
    /// Hue always comes from parentA; callers reach this when hues are equal or only one hue
    /// exists. The pattern is either a neighbouring new index (difPatternNewPatternChance) or one
    /// parent's pattern chosen by a coin flip.
    /// </summary>
    private void SameColorDifPattern(ParentData childPD, ParentData parentA, ParentData parentB, int numberOfPatterns)
    {
        
        if (m.RandomRange(0f, 1f) < Parameters.values.difPatternNewPatternChance)
        {
            childPD.pattern = GetIndexDifferentTo(parentA.pattern, parentB.pattern, numberOfPatterns);
            childPD.hue = parentA.hue;
        }
        else
        {
            childPD.hue = parentA.hue;
            if (m.CoinFlip())
            {
                childPD.pattern = parentA.pattern;
            }
            else
            {
                childPD.pattern = parentB.pattern;
            }
        }
            
        
        
    }

    /// <summary>
    /// Returns a value one step (Mod maxIndex) away from the inputs. Equal inputs step ±1 from a at
    /// random. For different inputs, a coin flip decides which is treated as `smaller`. If `bigger`
    /// sits right next to it, the step goes the other way so the result differs from both.
    /// Otherwise it steps ±1 from a.
    /// </summary>
    private int GetIndexDifferentTo(int a, int b, int maxIndex)
    {
        if(a == b)
        {
            return Utility.Mod(a + m.RandomMinusOneOrOne(),maxIndex);
        }

        int smaller;
        int bigger;
        if (m.CoinFlip())
        {
            smaller = a;
            bigger = b;
        }else {
            smaller = b;
            bigger = a;
        }

        // Example with maxIndex 6, a=2 and b=3. If smaller=2, Mod(1,6)=1 is not 3, but Mod(3,6)=3
        // is, so the method returns 1. If smaller=3, Mod(2,6)=2 equals bigger, so it returns 4.
        if(Utility.Mod(smaller-1,maxIndex) == bigger ) {
            return Utility.Mod(smaller + 1, maxIndex);
        }

        if (Utility.Mod(smaller + 1, maxIndex) == bigger)
        {
            return Utility.Mod(smaller - 1, maxIndex);
        }
        
        return Utility.Mod(a + m.RandomMinusOneOrOne(), maxIndex);

    }


}
