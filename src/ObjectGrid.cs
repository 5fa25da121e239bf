/*
 * Lays out a grid of ObjectButtons for a list of Data records, sorted by each record's order key.
 * Buttons come from two static pools shared by every grid, one with labels and one without, and go
 * back to a hidden parent when no longer needed. Handlers registered on the grid are combined into
 * delegates and attached to each button whenever its data changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ObjectGrid : GridLayoutWrapperPanel {
	/// <summary>
	/// Static, so buttons returned by one grid can be reused by any other.
	/// </summary>
	private static ObjectPool<ObjectButton> buttonPool;
	private static ObjectPool<ObjectButton> buttonNoTextPool;
	private static UnityEngine.RectTransform buttonPoolParent;
	private Action<ObjectData> DoOnClick;
	private Action<ObjectButton.Data> DoOnClickFullData;
	private Action<ObjectData> DoOnRightClick;
	private Action<ObjectData> DoOnHoverOver;
	private Action<ObjectData> DoOnHoverOut;
	private bool maskable;
	private bool noText;

	public override void CreateUI() {
		base.CreateUI();
		SetupGlobalObjectButtonPool();
		Spacing()
			.Anchor(UIAnchor.TopLeft,false);
	}

	public override void Style() {
		OpenStyle(StyleSheet.ObjectGridBackground);
		base.Style();
		CloseStyle();
	}

	public ObjectGrid OnClick(Action<ObjectData> onClick) {
		DoOnClick += onClick;
		return this;
	}

	public ObjectGrid OnClickFullData(Action<ObjectButton.Data> onClick) {
		DoOnClickFullData += onClick;
		return this;
	}

	public ObjectGrid OnRightClick(Action<ObjectData> onClick) {
		DoOnRightClick += onClick;
		return this;
	}

	public ObjectGrid OnHoverOver(Action<ObjectData> onHoverOver) {
		DoOnHoverOver += onHoverOver;
		return this;
	}
	
	internal ObjectGrid Maskable(bool v = true) {
		this.maskable = v;
		return this;
	}

	internal ObjectGrid SetNoText() {
		this.noText = true;
		return this;
	}

	public ObjectGrid OnHoverOut(Action<ObjectData> onHoverOut) {
		DoOnHoverOut += onHoverOut;
		return this;
	}

	/// <summary>
	/// Creates the shared pools and their hidden parent once; a later grid finds them already set
	/// and reuses them.
	/// </summary>
	private static void SetupGlobalObjectButtonPool() {
		if (buttonPool == null) {
			buttonPool = new ObjectPool<ObjectButton>(CreateContentsButton);
		}
		if (buttonNoTextPool == null) {
			buttonNoTextPool = new ObjectPool<ObjectButton>(CreateContentsButtonNoText);
		}
		// The parent is inactive, so buttons moved under it are hidden without being deactivated
		// one by one.
		if (buttonPoolParent == null) {
			var g = new UnityEngine.GameObject();
			buttonPoolParent = g.AddComponent<UnityEngine.RectTransform>();
			buttonPoolParent.SetParent(UIKit.uiCanvas.transform);
			g.SetActive(false);
			g.name = "UnusedObjectButtons";
		}
	}

	private static ObjectButton CreateContentsButton() {
		UIKit.OpenStyle(StyleSheet.GameUI);
		UIKit.OpenStyle(StyleSheet.ContentsGridButtons);
		var button = UIKit.CreateUI<ObjectButton>(UIKit.uiCanvasRectTransform);
		button.Finish();
		UIKit.CloseStyle();
		UIKit.CloseStyle();
		return button;
	}

	private static ObjectButton CreateContentsButtonNoText() {
		var button = CreateContentsButton();
		button.RemoveText();
		return button;
	}

	/// <summary>
	/// Existing buttons are refilled in sort order, new ones are taken from the pool only beyond
	/// the current count, and extras are returned from the end; e.g. five buttons and three records
	/// reuse the first three and return two.
	/// </summary>
	public void SetObjectsAndNames(IEnumerable<ObjectButton.Data> contentsList) {
		int k = 0;

		foreach (var c in contentsList.OrderBy(o => o.GetOrder())) {
			if (currentObjectButtons.Count > k) {
				SetUpButton(currentObjectButtons[k], c);
			}
			else {
				var b = noText ? buttonNoTextPool.GetInstance() : buttonPool.GetInstance();
				b.SetMaskable(maskable);
				SetUpButton(b, c);
				b.rectTransform.SetParent(transform, false);
				currentObjectButtons.Add(b);
			}
			k++;
		}
		while (currentObjectButtons.Count > k) {
			int lastIndex = currentObjectButtons.Count - 1;
			ReturnToPool(currentObjectButtons[lastIndex]);
			currentObjectButtons.RemoveAt(lastIndex);
		}
	}

	/// <summary>
	/// Handlers are rewired only when the data differs, so handlers added to the grid later reach a
	/// button only after its data changes; += on the grid means a handler added twice runs twice.
	/// </summary>
	private void SetUpButton(ObjectButton b, ObjectButton.Data d) {
		if (b.data != d) {
			b.ClearCallbacks();
			b.OnClick(DoOnClick);
			b.OnClickFullData(DoOnClickFullData);
			b.OnRightClick(DoOnRightClick);
			b.OnHoverOver(DoOnHoverOver);
			b.OnHoverOut(DoOnHoverOut);
			b.SetData(d);
		}
	}

	private List<ObjectButton> currentObjectButtons = new List<ObjectButton>();
	
	/// <summary>
	/// Collects buttons from the grid's hierarchy rather than from currentObjectButtons, then
	/// empties the list.
	/// </summary>
	public void ReturnContentsButtonsToPool() {
		foreach (var b in gameObject.GetComponentsInChildren<ObjectButton>()) {
			ReturnToPool(b);
		}
		currentObjectButtons.Clear();
	}
	
	/// <summary>
	/// Clearing data makes the next SetUpButton see a change and rewire handlers and content.
	/// </summary>
	private void ReturnToPool(ObjectButton b) {
		b.data = null;
		if (noText) {
			buttonNoTextPool.ReturnToPool(b);
		}
		else {
			buttonPool.ReturnToPool(b);
		}
		b.GetRectTransform().SetParent(buttonPoolParent.transform, false);
	}
}
