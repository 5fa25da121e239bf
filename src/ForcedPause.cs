/*
 * Describes one queued forced pause and chooses the UI action to run when it becomes active.
 * GetCallback checks, in order, for a message, a Prestige research window and the staffLevelUp
 * code. Anything else opens the research window stored in researchWindow.
 */
using System;

public class ForcedPause {
	public string statementCode;
	public string image;
	public PointType researchWindow;
	public bool ignoreColorBlock;
	public bool finishedCurrent;
	public MessageData message;
	public int staffObjectUID;

	internal Action GetCallback () {
		if (message != null) {
			return delegate {
				Backbone.instance.gameUI.newMessage.Open (message);
			};
		} else if (researchWindow == PointType.Prestige) {
			return delegate {
				Backbone.instance.gameUI.scienceWindow.RefreshOnNextOpen ();
				Backbone.instance.gameUI.ecologyWindow.RefreshOnNextOpen ();
				Backbone.instance.gameUI.prestigeWindow.Open (true);
			};
		} else if (statementCode == "staffLevelUp") {
			return delegate {
				Backbone.instance.gameUI.levelUpWindow.SetStaffModelThread (ModelThread.model.GetObjectByUID (staffObjectUID));
			};
		}
		return delegate {
			Backbone.instance.gameUI.researchWindowByPointType [researchWindow].Open (true);
		};
	}

	/// <summary>
	/// Requires message to be null, mirroring GetCallback, where a message takes precedence over
	/// any research window.
	/// </summary>
	public bool IsResearchType (PointType type) {
		return message == null && researchWindow == type;
	}
}
