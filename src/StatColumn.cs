/*
 * A text cell that shows an icon sprite on one line and a value on the next. Some variants scale
 * the icon and add a coloured heading. The instance setters write that text into this column, and
 * the static GetText overloads build the same strings for use elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatColumn : TextWrapper
{
	Color headingColor;

	public override void CreateUI ()
	{
		base.CreateUI();
		Alignment(TMPro.TextAlignmentOptions.Midline).LineSpacing(45f).Height(83);
	}

	public override void Style ()
	{
		base.Style();
		// The heading colour comes from the style's background colour, so the five-argument
		// SetValue needs Style to have run first.
		headingColor = style.backgroundColor;
	}

	public StatColumn SetValue(string icon, double value, string format)
	{
		Text(ExtensionMethods.Insert("{0}\n{1}", Utility.TextSprite(icon), value.ToString(format)));
		return this;
	}

	public StatColumn SetText(string icon, string text)
	{
		Text(ExtensionMethods.Insert("{0}\n{1}", Utility.TextSprite(icon), text));
		return this;
	}

	public StatColumn SetValue(string icon, int value, string format, int sizeOutOf100, string heading)
	{
		// The icon is drawn at sizeOutOf100 percent; for example, 60 gives <size=60%>. The heading
		// follows at 80% size in headingColor written as hex. Its size and colour tags reach to
		// the end of the text.
		Text(ExtensionMethods.Insert("<size={0}%>{1}</size>\n{2}\n<size=80%><#{3}>{4}",
			sizeOutOf100, Utility.TextSprite(icon), value.ToString(format), headingColor.ToHex(), heading));
		return this;
	}

	public static string GetText(string icon, double value, string format)
	{
		return ExtensionMethods.Insert("{0}\n{1}", Utility.TextSprite(icon), value.ToString(format));
	}

	public static string GetText(string icon, string textValue)
	{
		return ExtensionMethods.Insert("{0}\n{1}", Utility.TextSprite(icon), textValue);
	}

	public static string GetText(string icon, string textValue, int sizeOutOf100)
	{
		return ExtensionMethods.Insert("<size={0}%>{1}</size>\n{2}", sizeOutOf100, Utility.TextSprite(icon), textValue);
	}

	public static string GetText(string icon, double value, string format, int sizeOutOf100)
	{
		return ExtensionMethods.Insert("<size={0}%>{1}</size>\n{2}\n", sizeOutOf100, Utility.TextSprite(icon), value.ToString(format));
	}
}
