/*
 * Bar settings, where an unset default value falls back to 55; CreateData attaches BarData.
 */
using UnityEngine;

public class BarSpec : AbstractObjectSpec
{
	public int defaultValue;

	public override void Load(ObjectSpec spec)
	{
		if (defaultValue == 0)
		{
			defaultValue = 55;
		}
	}
	
	public override void CreateData(ObjectData o)
	{
		if (o.bar == null)
		{
			o.bar = new BarData();
		}
	}
}
