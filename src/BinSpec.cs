/*
 * Holds a guest's time at a bin and attaches BinData to new objects.
 */
using UnityEngine;

public class BinSpec : AbstractObjectSpec
{
	public int binTime;

	public override void Load(ObjectSpec spec)
	{
	}

	public override void CreateData(ObjectData o)
	{
		if (o.bin == null)
		{
			o.bin = new BinData();
		}
	}
}
