/*
 * Builds a top-right column of text rows for runtime diagnostics and lets the F7 and F8 keys drive
 * the thread profiler. CreateUI stacks five free debug rows, a tick row and the model and render
 * frame-rate rows. The setter methods write into those rows only while this object's own
 * GameObject is active. UpdateDiagnostics is meant to run once per frame: it refreshes a memory
 * readout about once a second and flips profiling state through ThreadProfiler's static fields.
 */
using System;
using UnityEngine;

public class DiagnosticUI : UIObject
{
	private TextWrapper modelFpsText;
	private TextWrapper modelSpeedText;
	private TextWrapper renderFpsText;
	private TextWrapper tickNumberText;
	private TextWrapper debugText1;
	private TextWrapper debugText2;
	private TextWrapper debugText3;
	private TextWrapper debugText4;
	private TextWrapper debugText5;

	private float timer;
	
	public override void CreateUI()
	{
		// Stretching to the parent and scaling by screen height keeps the fixed 700 width and
		// 30-pixel rows in proportion on any resolution.
		Anchor(AnchorPresets.StretchAll, false);
		ScaleBy(UIKit.ScaleType.ScreenHeight);

		// Two styles are opened here, so the two CloseStyle calls at the end must stay paired with
		// them.
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.DiagnosticUI);

		// Rows appear top to bottom in the order they are added, so debugText1 is the highest row
		// and the render FPS row is the lowest above the spacer.
		Add<Layout>().Vertical().Padding(0, 30, 0, 0).Anchor(AnchorPresets.TopRight, false).Pivot(AnchorPresets.TopRight).Width(700)
			.Add(out debugText1).Alignment(TMPro.TextAlignmentOptions.BottomRight).Height(30, false).Finish()
			.Add(out debugText2).Alignment(TMPro.TextAlignmentOptions.MidlineRight).Height(30, false).Finish()
			.Add(out debugText3).Alignment(TMPro.TextAlignmentOptions.MidlineRight).Height(30, false).Finish()
			.Add(out debugText4).Alignment(TMPro.TextAlignmentOptions.MidlineRight).Height(30, false).Finish()
			.Add(out debugText5).Alignment(TMPro.TextAlignmentOptions.MidlineRight).Height(30, false).Finish()
			.Add(out tickNumberText).Alignment(TMPro.TextAlignmentOptions.MidlineRight).Height(30, false).Finish()
			.Add(out modelFpsText).Alignment(TMPro.TextAlignmentOptions.MidlineRight).Height(30, false).Finish()
			.Add(out renderFpsText).Alignment(TMPro.TextAlignmentOptions.MidlineRight).Height(30, false).Finish()
			.Add<Spacer>().Height(85, false).Finish()
			.Finish();

		CloseStyle();
		CloseStyle();
	}

	public override void Style()
	{
	}

	public void SetTickNumber(int tickNumber) {
		// Values sent while the object is inactive are dropped, not queued, so a row keeps its old
		// text until the next call after reactivation.
		if (gameObject.activeSelf) tickNumberText.Text("Tick number: " + tickNumber);
	}

	public void SetModelFPS(float fps, float gameSpeed, float averageModelTime)
	{
		// Frame rate is shown to one decimal and game speed and model time to two, so 59.96 fps
		// displays as 60.0.
		if (gameObject.activeSelf) modelFpsText.Text("Model FPS: {0}, gs: {1}, {2}ms".Insert(fps.ToString("0.0"), gameSpeed.ToString("0.00"), averageModelTime.ToString("0.00")));
	}

	public void SetRenderFPS(float fps)
	{
		if (gameObject.activeSelf) renderFpsText.Text("Render FPS: " + fps.ToString("0.0"));
	}

	public void SetDebugText1(string s)
	{
		if (gameObject.activeSelf) debugText1.Text(s);
	}

	public void SetDebugText2(string s)
	{
		if (gameObject.activeSelf) debugText2.Text(s);
	}

	public void SetDebugText3(string s)
	{
		if (gameObject.activeSelf) debugText3.Text(s);
	}

	public void SetDebugText4(string s)
	{
		if (gameObject.activeSelf) debugText4.Text(s);
	}

	public void SetDebugText5(string s)
	{
		if (gameObject.activeSelf) debugText5.Text(s);
	}

	internal void UpdateDiagnostics()
	{
		if (gameObject.activeSelf)
		{
			// timer starts at 0, so the first active frame refreshes memory at once, and later
			// refreshes come after roughly one second of frame time each.
			timer -= Time.deltaTime;
			if (timer <= 0)
			{
				timer = 1;
				// Integer division truncates, so 2,599,999 bytes shows as 2MB; passing false reads
				// the count without forcing a collection.
				SetDebugText5("Memory: " + System.GC.GetTotalMemory(false) / 1000000 + "MB");
			}

			if (Input.GetKeyDown(KeyCode.F7))
			{
				// F7 alternates between the two branches: the first press starts profiling, and
				// the next finishes and clears it, turning the flag off only after the finish
				// calls.
				if (!ThreadProfiler.profile)
				{
					ThreadProfiler.profile = true;
					Debug.LogWarning("Start profile!");
				}
				else
				{
					ThreadProfiler.FinishProfile();
					ThreadProfiler.ClearAllProfileDiagnostics();
					Debug.LogWarning("Finish profile!");
					ThreadProfiler.profile = false;
				}
			}
			if (ThreadProfiler.profile)
			{
				// While profiling, this counts every frame in which the diagnostics object is
				// active.
				ThreadProfiler.frames++;
			}

			if (Input.GetKeyDown(KeyCode.F8)) {
				// F8 only raises the request flag; nothing here clears it again.
				ThreadProfiler.toggleProfileFromRender = true;
			}
		}
	}
}
