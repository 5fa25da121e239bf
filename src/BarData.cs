/*
 * Holds a bar's face flag, kept out of JSON, and caches its spec; the tooltip is always empty.
 */
using UnityEngine;
using Newtonsoft.Json;

public class BarData : ObjectDataChild
{
	BarSpec spec;

	[JsonIgnore]
	public bool showFace;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Create, Create);
		spec = o.GetSpec().bar;
	}

	void Create()
	{
	}

	public string GetTooltip()
	{
		return string.Empty;
	}

	public bool IsShowFace()
	{
		return showFace;
	}
}
