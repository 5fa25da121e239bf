/*
 * Shows one scenario section's title, reward and one row per objective, and passes completion and
 * text updates on to those rows. SetSection reads each objective's completion on the model thread.
 * It then opens the window on the render thread if needed, rebuilds the rows from the pool with
 * alternating highlight, and resizes the window a frame later. AnimateOut fades and bobs the
 * window, then dismisses it and reports the section complete on the model thread. The IWindow
 * members are fixed flags or empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The dismissable window that appears when you click the objective toggles. This shows the objective title
/// and a list of PASS/FAIL elements the player must meet to win.
/// </summary>
public class ObjectivesWindow : UIObject, IWindow
{
    ObjectPoolContainer rowPool;
    /// <summary>
    /// Rebuilt on every SetSection, so completion updates for objectives of any other section find
    /// no key and are ignored.
    /// </summary>
    Dictionary<Objective, ObjectiveRow> objectiveRows = new Dictionary<Objective, ObjectiveRow>();

    TitleBar titleBar;

    Layout mainPanel;
    LayoutPanel container;

    /// <summary>
    /// Assigned as soon as SetSection is called, before the rows are built asynchronously, so the
    /// toggles' checks in the same frame already see the new section.
    /// </summary>
    public ScenarioSection currentSection;

    /// <summary>
    /// The window is not dismissable and immobile is true; it is closed through DismissSingleWindow
    /// instead.
    /// </summary>
    public bool dismissable
    {
        get { return false; }
    }

    public bool immobile
    {
        get { return true; }
    }

    #region UI
    public override void CreateUI()
    {
        Anchor(UIAnchor.Center)
            .Pivot(UIAnchor.TopRight)
            .Width(295)
            .Height(325);

        ScaleBy(UIKit.ScaleType.ScreenHeight);

        Add(out rowPool).SetCreateMethod(CreateRow).Finish();

        OpenStyle(StyleSheet.Window);
        Add(out mainPanel)
            .Vertical()
            .DisableChildForceExpandHeight()
            .Anchor(UIAnchor.TopRight)
            .Pivot(UIAnchor.TopRight)
            .Width(295)
            .OpenStyle(StyleSheet.WindowTopLine)
                .Add<BackgroundImage>()
                    .FixedHeight(2)
                    .Anchor(UIAnchor.BottomStretch)
                    .Finish() // Window Top Line
                .CloseStyle()
            .OpenStyle(StyleSheet.TitleBar)
            .OpenStyle(StyleSheet.ObjectivesTitleBar)
            .Add(out titleBar)
                .ShowDismiss(false)
                .SetNotDraggable()
                .Height(73)
                .Finish()
            .CloseStyle()
            .CloseStyle()
            .Add(out container)
                .Vertical()
                .DisableChildForceExpandHeight()
                .Finish()
            .Finish() // Main Panel
            .CloseStyle();

        // The container's height follows the number of rows, and that drives the mainPanel height
        // read by ResizeCoroutine.
        container.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        container.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

        AddComponent<ContainChildrenFitter>();
    }

    public override void Style()
    {
    }

#endregion
    internal void SetSection(ScenarioSection section)
    {
        Debug.Log("SetSection: " + section.sectionId);

        currentSection = section;

        ModelThread.Do(() =>
        {
            var objectives = new List<Tuple<Objective, bool>>();

            // First get all the objective/check-state data, so that rows can be populated without re-checking
            // all these interfaces again
            foreach (var objective in section.objectives)
            {
                // IsComplete needs ModelThread.model, so it is evaluated here, and the render
                // thread only reads the stored flag.
                objectives.Add(new Tuple<Objective, bool> (objective, objective.IsComplete(ModelThread.model)));
            }

            RenderThread.Do(() =>
            {
                // An inactive window is not open yet, so it is opened and faded in; an open window
                // just swaps its content.
                if (!gameObject.activeSelf)
                {
                    // If we're the first to open, set the titlebar/position without transition
                    SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(this);
                    UITransitions.FadeIn(gameObject, 0.5f);
                }

                // Without section inserts an empty array is still passed to SS.Get.
                var inserts = section.inserts != null ? section.inserts.SSAll().ToArray() : new string[0];

                // Update titlebar
                titleBar.Text(SS.Get((section.titleId == null) ? section.sectionId : section.titleId, inserts) + "\n<size=70%>" + SS.Get("rewardColon", section.reward.GetString(inserts)) + "</size>");

                // Create one row per objective
                rowPool.ReturnAllToPool();
                // Cleared after the pool reclaim so no key keeps pointing at a row that may be
                // reused for another objective.
                objectiveRows.Clear();
                // Rows alternate starting with highlighted, e.g. three objectives give on, off,
                // on.
                bool highlighted = false;
                foreach (var pair in objectives)
                {
                    var instance = rowPool.GetInstance<ObjectiveRow>();
                    instance.rectTransform.SetParent(container.rectTransform, false);
                    // The flag computed on the model thread makes the row start checked with no
                    // sound or flash.
                    instance.SetObjectiveRenderThread(pair.obj1, pair.obj2);
                    objectiveRows[pair.obj1] = instance;

                    if (highlighted)
                        instance.SetBackgroundHighlight(false);
                    else
                        instance.SetBackgroundHighlight(true);
                    highlighted = !highlighted;
                }
                Resize();
            });
        });
    }

    void Resize()
    {
        SingletonPrefab<Backbone>.instance.StartCoroutine(ResizeCoroutine());
    }

    /// <summary>
    /// Started on Backbone so it can run while this window is still inactive. It polls each frame
    /// until the window is active in the hierarchy. It then waits one more frame so layout has
    /// sized mainPanel, and copies that height once.
    /// </summary>
    IEnumerator ResizeCoroutine()
    {
        while (true)
        {
            if (gameObject.activeInHierarchy)
            {
                yield return null;
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, mainPanel.rectTransform.rect.height);
                yield break;
            }

            yield return null;
        }
    }

	/// <summary>
	/// Pool create method: each new row goes under container with the GameUI and Window styles.
	/// </summary>
	private ObjectiveRow CreateRow()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.Window);
        container.Add(out ObjectiveRow objective).Finish();
        CloseStyle();
        CloseStyle();
        return objective;
    }

    internal void UpdateObjectiveText()
    {
        foreach (var objective in objectiveRows.Values)
        {
            objective.UpdateText();
        }
    }

    internal void SetObjectiveComplete(Objective objective, bool value)
    {
        if (objectiveRows.ContainsKey(objective))
            objectiveRows[objective].SetComplete(value);
    }

	internal void AnimateOut()
	{
        // Clears the active tool before the completion animation.
        SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("section_complete"));
        // PostAnimationSectionComplete runs only after the fade ends and the window is dismissed.
        UITransitions.FadeOut(gameObject, 0.2f, () =>
        {
            // Hide the window
            SingletonPrefab<Backbone>.instance.gameUI.windowManager.DismissSingleWindow(this);
            ModelThread.Do(() =>
            {
                currentSection.PostAnimationSectionComplete();
            });
        }, 0.65f, true); // Go halfway white on this fadeout..

        // Squish it (quad-in-out), then grow it (quad-in-out)
        Go.to(rectTransform, .3f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(25)), true).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(t =>
        {
            // The second relative move cancels the first's downward offset of 25 scaled units, so
            // the window ends where it began.
            Go.to(rectTransform, .3f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, UIKit.ScaleYDimension(25)), true).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(t2 =>
            {
            });
        });
    }

    internal void SetVisible(bool value)
    {
        // Only mainPanel is hidden, so currentSection and the rows stay as they are.
        mainPanel.gameObject.SetActive(value);
    }

    /// <summary>
    /// These IWindow members have no work to do for this window.
    /// </summary>
    public void UpdateValues()
    {
    }

    public void SetObject(ObjectData o)
    {
    }

    public void PostDismiss()
    {
    }

    public void OnOpen()
    {
    }
}
