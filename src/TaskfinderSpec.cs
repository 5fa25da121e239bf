/*
 * Spec part that holds taskfinder tags and attaches a TaskfinderData to an object that lacks one.
 */
using System;

[Serializable]
public class TaskfinderSpec : AbstractObjectSpec {
	public string[] tags;

	public override void Load (ObjectSpec spec) {}

	public override void CreateData(ObjectData o){
		if(o.taskfinder == null){
			o.taskfinder = new TaskfinderData();
		}
	}
}
