/*
 * Configures a walk-in object: the time spent inside, the moodlet fixed, the walk-to offset and
 * prestige. It attaches a WalkInsideData to objects lacking one.
 */
using System;

[Serializable]
public class WalkInsideSpec : AbstractObjectSpec {

	public int insideTime;
	public GuestData.Moodlet fixesMoodlet;
	public Coord walkToCoord;
	public string soundId;
	public int prestige;

	public override void Load(ObjectSpec spec){}

	public override void CreateData(ObjectData o){
		if(o.walkInside == null){
			o.walkInside = new WalkInsideData();
		}
	}
}
