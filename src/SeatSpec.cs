/*
 * Seat settings; Load defaults the animation to "sit" and a zero reset multiplier to 1.
 */
using UnityEngine;
using Newtonsoft.Json;

public class SeatSpec : AbstractObjectSpec
{
	/// <summary>
	/// Its length sizes every per-seat array in SeatData.
	/// </summary>
	public Coord[] seats;
	public GuestData.Moodlet moodlet = GuestData.Moodlet.energy;
	public int sitTime;
	public string sitAnimation;
	public int prestige;
	public float moodResetMultiplier;

	public override void Load(ObjectSpec spec)
	{
		if (sitAnimation == null)
		{
			sitAnimation = "sit";
		}

		if (moodResetMultiplier == 0)
		{
			moodResetMultiplier = 1;
		}
	}

	public override void CreateData(ObjectData o)
	{
		if (o.seat == null)
		{
			o.seat = new SeatData();
		}
	}
}
