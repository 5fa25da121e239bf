/*
 * Counts objects added under one spec, keeping the highest prestige value from the spec's animal
 * stats and the first nonzero enjoy chance. Equality and hashing use spec, count and chance, but
 * not value.
 */
using System;
using UnityEngine;

public class Data
{
    public void Add(ObjectData o)
    {
        // Overwritten on every call, so the spec of the last added object wins.
        this.spec = o.GetSpec();
        this.howMany++;
        AnimalStats stats = this.spec.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null)
        {
            AnimalStats.PrestigeValue prestige = stats.prestige;
            if (prestige != null)
            {
                this.value = Mathf.Max(this.value, prestige.value);
            }
        }
        // Fetched only while still zero, so a later Add retries if an object reports zero.
        if (this.chance == 0)
        {
            this.chance = o.Get<int>(Events.PrestigeEnjoyChance);
        }
    }

    public override bool Equals(object other)
    {
        Data obj = other as Data;
        return !((object)obj == null) && ((object)this.spec == (object)obj.spec && this.howMany == obj.howMany && this.chance == obj.chance);
    }

    public override int GetHashCode()
    {
        return ((!(this.spec == null)) ? this.spec.id.GetHashCode() : 0) + (this.howMany * 3739) + (this.chance * 1098353);
    }

    public static bool operator ==(Data one, Data two)
    {
        // When either side is null, object.Equals returns true only if both are null.
        return (!((object)one == null) && !((object)two == null)) ? one.Equals(two) : object.Equals(one, two);
    }

    public static bool operator !=(Data one, Data two)
    {
        return !(one == two);
    }

    public ObjectSpec spec;

    public int howMany;

    public int chance;

    public int value;
}
