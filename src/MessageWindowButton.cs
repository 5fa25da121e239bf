/*
 * Message button that switches to the "message_new" icon and shows the count when there are new
 * messages. At zero it goes back to the plain icon and hides the count.
 */
using UnityEngine;
using DigitalRuby.PyroParticles;

public class MessageWindowButton : FlatImageButton
{
	public TextWrapper text;

	public override void CreateUI()
	{
		base.CreateUI();

		Add(out text)
		.Alignment(TMPro.TextAlignmentOptions.Midline)
		.Anchor(0.63f, 0.796f, 0.56f, 0.721f)
		.Finish();
	}

	public override void Style()
	{
		base.Style();
	}

	internal void SetNumberOfNewMessages(int n)
	{
		if (n == 0)
		{
			Image("message", 0.6f);
			text.gameObject.SetActive(false);
		}
		else
		{
			Image("message_new", 0.6f);
			text.Text(n.ToString());
			text.gameObject.SetActive(true);
		}
	}
}
