/*
 * Shows this toggle only when the named build-menu button is in its configured set. It narrows a
 * sequence of object specs with a filter that gets the toggle's on/off state and each spec.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BuildCircleToggle: CircleToggle {
	
	private HashSet <string> buttonsThatNeedToggle;

	private Func <bool, ObjectSpec, bool> filter;

	public void ShowToggleBasedOnButton(string buttonName){
		
		gameObject.SetActive (buttonsThatNeedToggle.Contains(buttonName));

	}

	public void SetButtonsThatNeedToggle(HashSet<string> buttonsThatNeedToggle, Func<bool, ObjectSpec, bool> filter){

		this.buttonsThatNeedToggle = buttonsThatNeedToggle;
		this.filter = filter;

	}

	internal void SetButtonThatNeedToggle (string buttonName, Func<bool, ObjectSpec, bool> filter)
	{
		this.buttonsThatNeedToggle = new HashSet<string>() {buttonName};
		this.filter = filter;
	}

	internal IEnumerable<ObjectSpec> AddFilter (IEnumerable<ObjectSpec> specs)
	{
		// Where is deferred, so isOn is read when the result is enumerated, not when AddFilter is
		// called. A filter must have been set by then.
		return specs.Where((ObjectSpec s) => { return filter(isOn, s); });
	}
}
