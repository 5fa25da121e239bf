/*
 * Draws a horizontal row of equal segments that shows an integer value by making each segment
 * visible or invisible through its CanvasGroup alpha. SetIncrements has to run before Style, Value
 * or ValueWithMod, because those loop over the bars array it creates. Color derives the three
 * tints that ValueWithMod uses to separate a base value from a positive or negative modifier.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscreteProgressBar : Layout
{
	private Color normalColor;
	private Color negativeColor;
	private Color positiveColor;

	private Image background;
	private ImageWrapper[] bars;

	public override void CreateUI()
	{
		Pivot(UIAnchor.Center);
		// This Image paints the background that shows through the 1-pixel gaps between segments.
		background = gameObject.AddComponent<Image>();

		Horizontal().Spacing(1);
	}

	public override void Style()
	{
		background.color = style.backgroundColor;
		for (int i = 0; i < bars.Length; i++)
		{
			// Style gives every segment one colour; ValueWithMod later recolours individual
			// segments.
			bars[i].image.color = style.toggleOnColor;
		}
	}

	public DiscreteProgressBar SetIncrements(int count)
	{
		//If this object is from ObjectPool, reuse any existing increments
		if (bars != null)
		{
			// A pooled bar that already has the requested count keeps its segments; any other
			// count destroys them and builds a fresh set.
			if (bars.Length == count)
			{
				return this;
			}
			else
			{
				for (int i = 0; i < bars.Length; i++)
				{
					Destroy(bars[i].gameObject);
				}
				bars = null;
			}
		}

		bars = new ImageWrapper[count];
		for (int i = 0; i < bars.Length; i++)
		{
			Add(out bars[i]).Anchor(AnchorPresets.VertStretchCenter, false).Pivot(AnchorPresets.BottomCenter).Finish();
		}

		return this;
	}

	public void Value(int value)
	{
		for (int i = 0; i < bars.Length; i++)
		{
			// A value of zero or less hides every segment, and a value at or above the segment
			// count shows them all.
			if (i < value)
			{
				bars[i].canvasGroup.alpha = 1;
			}
			else
			{
				bars[i].canvasGroup.alpha = 0;
			}
		}
	}

	public void ValueWithMod(int value, int mod) {

		for (int i = 0; i < bars.Length; i++) {

			// Example with mod 0 or less: value 3 and mod -2 show segments 0 to 2 in the normal
			// colour and 3 to 4 in the negative colour. With mod above 0, value 5 and mod 2 show 0
			// to 2 normal and 3 to 4 positive.
			if (mod <= 0) { // if value is negative or zero then show value as normal, then show negative
				if (i < value) {
					bars[i].canvasGroup.alpha = 1;
					bars[i].Color(normalColor);

				} else if (i < value - mod) {
					bars[i].canvasGroup.alpha = 1;
					bars[i].Color(negativeColor);

				} else {
					bars[i].canvasGroup.alpha = 0;
				}
			} else { // if value is positive then show current value as normal, then show as positive
				if (i < value - mod) {
					bars[i].canvasGroup.alpha = 1;
					bars[i].Color(normalColor);

				} else if (i < value) {
					bars[i].canvasGroup.alpha = 1;
					bars[i].Color(positiveColor);

				} else {
					bars[i].canvasGroup.alpha = 0;
				}
			}

		}
	}

	public DiscreteProgressBar Color(Color color) {
		normalColor = color;
		// The positive tint is less saturated and a little brighter, while the negative tint has
		// the same hue and saturation with its brightness lowered by 0.7.
		positiveColor = color.AddHSV(0, -0.4f, 0.1f);
		negativeColor = color.AddHSV(0, 0, -0.7f);
		return this;
	}
}
