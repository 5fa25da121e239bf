/*
 * Pairs a name and an optional insert with point values. Equality and hashing use only name and
 * insert, so entries that differ only in points compare equal.
 */
using System;

public class TalkData : IEquatable<object>
{
	public string name;

	public string insert;

	public PointValueSet pvs;

	/// <summary>
	/// There is no separator, so name "ab" with no insert and name "a" with insert "b" give the
	/// same id, though Equals tells them apart.
	/// </summary>
	public string id
	{
		get
		{
			if (insert == null)
			{
				return name;
			}
			return name + insert;
		}
	}

	public string GetDisplayString(bool withPoints)
	{
		if (withPoints)
		{
			if (insert != null)
			{
				return pvs.ToStringNoPlus() + "<indent=16em>" + SS.Get(name, SS.Get(insert)) + "</indent>";
			}
			return pvs.ToStringNoPlus() + "<indent=16em>" + SS.Get(name);
		}
		if (insert != null)
		{
			return SS.Get(name, SS.Get(insert));
		}
		return SS.Get(name);
	}

	public bool Equals(TalkData other)
	{
		if (other == null)
		{
			return false;
		}
		if (name == other.name)
		{
			return insert == other.insert;
		}
		return false;
	}

	public override int GetHashCode()
	{
		int num = 17;
		int num2 = num * 23 + name.GetHashCode();
		// A null insert hashes as 0, which keeps the hash consistent with Equals.
		return num2 * 23 + (insert == null ? 0 : insert.GetHashCode());
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as TalkData);
	}
}
