/*
 * Attaches an UglyEquipmentData to an object lacking one; there is nothing to load.
 */
using System;

[Serializable]
public class UglyEquipmentSpec : AbstractObjectSpec {

	public override void Load(ObjectSpec spec){}

	public override void CreateData(ObjectData o){
		if(o.uglyEquipment == null){
			o.uglyEquipment = new UglyEquipmentData();
		}
	}
}
