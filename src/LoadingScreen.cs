/*
 * Loading overlay with a logo, a title and a log. Any thread can add a log line through
 * AddLoadingTextThreadSafe, which prepends the line under Lock and flags a change. Update copies
 * the log under the same lock and sets the text only when the flag is set. After Stop, the next
 * Update applies any pending text and then sets stopped, and every later frame returns early.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScreen : UIObject
{

	private object Lock = new object();

	private TextWrapper loadingTitle;

	private TextWrapper loadingText;

	private string latestLog;

	private string visibleLog;

	private bool textChanged;

	private bool stop;

	private bool stopped;

	public bool loadFailed;

	public bool disableModsAndTryAgain;

	public override void CreateUI()
	{
		OpenStyle(StyleSheet.LoadingScreen).Add<ImageWrapper>().Image("logo", 0.4f, raycastTarget: false).X(0f)
			.Y(230f)
			.Anchor(UIAnchor.CentreTop, middleOfRect: false)
			.Pivot(UIAnchor.CentreTop)
			.Finish()
			.Add<TextWrapper>(out loadingTitle)
			.Text(SS.Get("loading") + "...")
			.Alignment(TMPro.TextAlignmentOptions.Bottom)
			.Width(1000f)
			.Height(200f, extend: false)
			.X(0f)
			.Y(-100f)
			.Anchor(UIAnchor.CentreTop, middleOfRect: false)
			.Pivot(UIAnchor.BottomCentre)
			.Finish()
			.OpenStyle(StyleSheet.LoadingScreenSubText)
			.Add<TextWrapper>(out loadingText)
			.Alignment(TMPro.TextAlignmentOptions.Top)
			.OverflowMode(TMPro.TextOverflowModes.Truncate)
			.Width(1000f)
			.Height(540f, extend: false)
			.X(0f)
			.Y(-120f)
			.Anchor(UIAnchor.CentreTop, middleOfRect: false)
			.Pivot(UIAnchor.TopCentre)
			.Finish()
			.CloseStyle()
			.CloseStyle();
	}

	public void FadeIn(System.Action callback)
	{
		UITransitions.FadeIn(gameObject, 0.3f, callback, 0.2f, true);
	}

	public void FadeOut(System.Action callback)
	{
		UITransitions.FadeOut(gameObject, 0.3f, callback, 0f, true);
	}

	public void AddLoadingTextThreadSafe(string newText)
	{
		lock (Lock)
		{
			// The newest line goes on top: adding B to a log holding A gives B, a newline, then A.
			// A null log concatenates as empty.
			latestLog = newText + "\n" + latestLog;
			textChanged = true;
		}
	}

	internal void Stop()
	{
		stop = true;
	}

	private void Update()
	{
		if (stopped)
		{
			return;
		}
		// The log is copied under the lock and the text is set after it, so the lock is held only
		// for the copy.
		bool flag = false;
		lock (Lock)
		{
			if (textChanged)
			{
				flag = true;
				textChanged = false;
				visibleLog = latestLog;
			}
		}
		if (flag)
		{
			loadingText.Text(visibleLog);
		}
		if (stop)
		{
			stopped = true;
		}
	}

	public override void Style()
	{
	}

	public void Clear()
	{
		loadingText.Text(string.Empty);
		latestLog = string.Empty;
	}

	internal void UpdateLanguage()
	{
		loadingTitle.Text(SS.Get("loading") + "...");
	}
}
