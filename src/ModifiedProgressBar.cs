/*
 * Extends a progress bar with a second coloured segment that shows a change to the progress value.
 * A positive change is drawn as the last part of the filled bar, and a negative one as a darker
 * segment past its end.
 */
using UnityEngine;

public class ModifiedProgressBar : ProgressBar {
	private ImageWrapper modifier;
	private Color positiveColor;
	private Color negativeColor;

	public override void CreateUI() {
		base.CreateUI();
		Add(out modifier)
			.Anchor(UIAnchor.BottomLeft)
			.Pivot(UIAnchor.MiddleLeft)
			.Finish();
	}

	public override void Style() {
		base.Style();
		positiveColor = style.toggleOnColor.AddHSV(0, -0.4f, 1);
		negativeColor = style.toggleOnColor.AddHSV(0, 0, -0.7f);
		modifier.image.color = positiveColor;
	}

	/// <summary>
	/// Progress at or above 1 is scaled down to 1 along with the modifier, e.g. p 1.5 and mod 0.3
	/// become 1 and 0.2; the main bar then fills 0.8 and the modifier covers 0.8 to 1. With p 0.5
	/// and mod -0.2 the bar fills 0.5 and the modifier covers 0.5 to 0.7.
	/// </summary>
	public void SetProgressAndModifier(float p, float mod) {
		if (p >= 1) {
			mod *= 1/p;
			p *= 1/p;
		}
		if (mod >= 0) {
			p -= mod;
			modifier.Color(positiveColor);
		}
		else {
			mod = -mod;
			modifier.Color(negativeColor);
		}
		SetProgress(p);
		if (vertical) {
			modifier.FixedY(p * rectTransform.rect.height);
			modifier.FixedHeight(mod * rectTransform.rect.height);
		}
		else {
			modifier.FixedX(p * rectTransform.rect.width);
			modifier.FixedWidth(mod * rectTransform.rect.width);
		}
	}

	public override ProgressBar Vertical() {
		base.Vertical();
		modifier
			.Anchor(UIAnchor.BottomStretch)
			.Pivot(UIAnchor.MiddleBottom);
		return this;
	}

	public override ProgressBar Color(Color color) {
		base.Color(color);
		positiveColor = color.AddHSV(0, -0.4f, 0.1f);
		negativeColor = color.AddHSV(0, 0, -0.7f);
		return this;
	}
}
