/*
 * Displays one grid entry as a button built from a Data record, showing a model of an object or
 * spec, or an image, with a name label, a two-pixel mood bar, an optional tick and an optional
 * highlight border. Data compares by value, so SetData skips all work when handed content equal to
 * what it already shows. The click and hover helpers wrap the caller's callbacks so they read the
 * button's data when the event fires, not when they are registered, which lets a pooled button
 * take new data and keep its handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ObjectButton : FlatModelButton {
	public Data data;
	public MoodBar moodBar;
	public ImageWrapper image;
	public ImageWrapper border;
	private ColorBlock origColorBlock;
	private ColorBlock imageBlock;
	private bool hasTick;

	/// <summary>
	/// Describes what one button shows; equality and hashing cover every displayed field, including
	/// the object and spec, so two separately built records for the same content compare equal.
	/// </summary>
	public class Data : System.IEquatable<object> {
		public string name;
		public string id;
		public ObjectData o;
		public int mood;
		public bool showFace;
		public ObjectSpec spec;
		public bool desaturate;
		public bool addTick;
		public int manualOrder;
		public string image;
		public bool hideText;
		public float alpha;
		public bool highlight;
		public ColorBlock imageBlock;
		/// <summary>
		/// Multiplier that puts animal health far above the tag order in GetOrder.
		/// </summary>
		const double HealthOrder = 1e29;

		public Data() {
		}
		public Data(ObjectData o) {
			this.o = o;
			name = o.name;
			id = o.specId;
			mood = o.Get<int>(Events.GetBarValue);
		}

		/// <summary>
		/// Sort key used by ObjectGrid in ascending order: a nonzero manual order wins, records
		/// without an object sort by their name prefixed with "z", and staff sort by hire tick. For
		/// an animal, health 100 gives -1e29 and health 50 gives -5.1e30, so less healthy animals
		/// come first, with nameSpecTagOrder added on top.
		/// </summary>
		internal double GetOrder() {
			if (manualOrder != 0) {
				return manualOrder;
			}
			if (o == null) {
				return ("z" + name).ToOrderDouble();
			}
			if (o.staff != null) {
				return o.staff.dayTickHired;
			}
			double health = 0;
			if (o.animal != null) {
				health = (-101 + o.animal.GetIntHealth()) * HealthOrder;
			}
			health += o.nameSpecTagOrder;
			return health;
		}

		public Data(ObjectSpec spec) {
			this.spec = spec;
			name = SS.Get(spec.id);
			id = spec.id;
		}

		public Data(string text) {
			name = text;
		}

		public override bool Equals(object other) {
			if (other == null) {
				return false;
			}
			var o = (Data)other;
			return object.Equals(name, o.name) && object.Equals(id, o.id) && object.Equals(spec, o.spec) && object.Equals(this.o, o.o) && object.Equals(mood, o.mood) && object.Equals(showFace, o.showFace) && object.Equals(desaturate, o.desaturate) && object.Equals(manualOrder, o.manualOrder) && object.Equals(image, o.image) && object.Equals(hideText, o.hideText) && object.Equals(alpha, o.alpha) && object.Equals(highlight, o.highlight) && object.Equals(imageBlock, o.imageBlock) && object.Equals(addTick, o.addTick);
		}

		internal void SetManualOrder(int manualOrder) {
			this.manualOrder = manualOrder;
		}

		/// <summary>
		/// Combines every field that Equals compares, so records that compare equal hash alike.
		/// </summary>
		public override int GetHashCode() {
			return
				(937 * (name?.GetHashCode() ?? 0)) +
				(123425 * (id?.GetHashCode() ?? 0)) +
				((o != null) ? 27644437 * o.uid : 3740273) +
				((spec != null) ? 38167924 * spec.id.GetHashCode() : 12937) +
				83619 * mood +
				((showFace) ? 122332 : 0) +
				((desaturate) ? 14081 : 0) +
				((addTick) ? 656578 : 0) +
				5488 * manualOrder +
				(image?.GetHashCode() ?? 0) +
				((hideText) ? 27 : 46) +
				(int)(alpha*1470) +
				((highlight) ? 583 : 3561) +
				imageBlock.GetHashCode()
			;
		}

		/// <summary>
		/// When either side is null this falls back to object.Equals, so null equals only null and
		/// no member is called on a null reference.
		/// </summary>
		public static bool operator ==(Data x, Data y) {
			if (((object)x == null) || ((object)y == null))
				return Equals(x, y);

			return x.Equals(y);
		}

		public static bool operator !=(Data x, Data y) {
			return !(x == y);
		}
	}
	public override void CreateUI() {
		OpenStyle(StyleSheet.ObjectButton);
		base.CreateUI();
		CloseStyle();
		SoundId("object_button");
		AddBar();
		Add(out image)
			.Anchor(UIAnchor.MiddleStretch)
			.Finish();
	}

	public override void Style() {
		OpenStyle(StyleSheet.ObjectButton);
		origColorBlock = style.buttonColorBlock;
		base.Style();
		CloseStyle();
	}

	/// <summary>
	/// The wrapper reads data.o when the click happens, so it follows whatever data SetData last
	/// assigned.
	/// </summary>
	public ObjectButton OnClick(Action<ObjectData> onClick) {
		if (onClick != null) {
			OnClick(()=>onClick(data.o));
		}
		return this;
	}

	public ObjectButton OnClickFullData(Action<Data> onClick) {
		if (onClick != null) {
			OnClick(()=>onClick(data));
		}
		return this;
	}

	public ObjectButton OnRightClick(Action<ObjectData> onClick) {
		if (onClick != null) {
			OnRightClick(()=>onClick(data.o));
		}
		return this;
	}

	public ObjectButton OnHoverOver(Action<ObjectData> onHoverOver) {
		if (onHoverOver != null) {
			// Besides the caller's action, hovering tints a visible image with the highlighted
			// colour from the last image colour block set by SetData.
			OnHoverOver(()=>{onHoverOver(data.o);if (image.gameObject.activeSelf) {image.Color(imageBlock.highlightedColor);}});
		}
		return this;
	}

	public ObjectButton OnHoverOut(Action<ObjectData> onHoverOut) {
		if (onHoverOut != null) {
			OnHoverOut(()=>{onHoverOut(data.o);if (image.gameObject.activeSelf) {image.Color(imageBlock.normalColor);}});
		}
		return this;
	}

	/// <summary>
	/// The mood bar spans the full width at the bottom edge, two units high.
	/// </summary>
	private ObjectButton AddBar() {
		this.OpenStyle(StyleSheet.MoodBar);
		Add(out moodBar)
			.Anchor(0,1,0,0)
			.Pivot(UIAnchor.MiddleBottom)
			.Height(2)
			.Finish();
		CloseStyle();
		return this;
	}

	/// <summary>
	/// Destroys the label and stretches the model over the whole button; SetData's null check on
	/// textWrapper then skips the label once it is destroyed.
	/// </summary>
	internal ObjectButton RemoveText() {
		Destroy(textWrapper.gameObject);
		model.Anchor(0, 1, 0, 1);
		return this;
	}

	/// <summary>
	/// The == here is Data's value comparison, so equal content returns early; ObjectGrid clears
	/// data to null on return to the pool, which forces a full refresh on reuse.
	/// </summary>
	public void SetData(ObjectButton.Data d) {
		if (data == d) {
			return;
		}
		data = d;
		if (textWrapper != null) {
			if (data.name != null) {
				textWrapper.gameObject.SetActive(true);
				Text(data.name);
			}
			else if (data.hideText) {
				textWrapper.gameObject.SetActive(false);
			}
		}
		// The tick reuses the image wrapper, moving it into a corner, so the branches below keep
		// the image visible while a tick is shown.
		if (d.addTick && !hasTick) {
			AddTick();
		}
		else if (!d.addTick && hasTick) {
			RemoveTick();
		}
		// Content has one source, chosen in order: an explicit image, then the object's model,
		// then the spec's model, else nothing.
		if (data.image != null) {
			image.gameObject.SetActive(true);
			image.Image(data.image);
			imageBlock = data.imageBlock;
			image.Color(imageBlock.normalColor);
			Clear();
		}
		else if (data.o != null) {
			if (!hasTick) {
				image.gameObject.SetActive(false);
			}
			Model(data.o);
		}
		else if (data.spec != null) {
			if (!hasTick) {
				image.gameObject.SetActive(false);
			}
			Model(data.spec.id);
		}
		else {
			if (!hasTick) {
				image.gameObject.SetActive(false);
			}
			Clear();
		}
		if (d.desaturate) {
			Desaturate();
		}
		else {
			Resaturate();
		}
		moodBar.SetMood(data.mood);
		// An alpha of 0, the default for a new record, is treated as fully opaque rather than
		// invisible.
		if (data.alpha != 0) {
			this.background.color = background.color.SetAlpha(data.alpha);
		}
		else {
			this.background.color = background.color.SetAlpha(1);
		}
		// The border is created on the first highlighted record and only shown or hidden after
		// that.
		if (data.highlight) {
			if (border == null) {
				Add(out border)
					.SetBorderOnly(true)
					.Image("1pxborder")
					.Color(Utility.ColorFromHex(0xFFAE00FF))
					.Anchor(UIAnchor.MiddleStretch)
					.Finish();
			}
			else {
				border.gameObject.SetActive(true);
			}
		}
		else {
			if (border != null) {
				border.gameObject.SetActive(false);
			}
		}
	}

	private void AddTick() {
		image.Image("tick");
		image.Anchor(0.75f, 0.93f, 0.75f, 0.93f);
		image.gameObject.SetActive(true);
		hasTick = true;
	}

	private void RemoveTick() {
		image.Clear();
		image.Anchor(UIAnchor.MiddleStretch);
		image.gameObject.SetActive(false);
		hasTick = false;
	}

	/// <summary>
	/// Builds a colour block whose normal colour is made 30 percent opaque while keeping the
	/// highlighted and pressed colours; the other colour block fields keep their default values.
	/// </summary>
	public static ColorBlock AddHighlight(ColorBlock colorBlock) {
		return new ColorBlock {
			normalColor = colorBlock.normalColor.SetAlpha(0.3f),
			highlightedColor = colorBlock.highlightedColor,
			pressedColor = colorBlock.pressedColor,
			colorMultiplier = 1
		};
	}
}
