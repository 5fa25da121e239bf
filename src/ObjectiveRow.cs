using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One row of the Objectives Window. 
/// It represents a condition that the player must meet to succeed the level. 
/// It is the grey box with white text that also has a check mark box on the left,
/// and a tiny information button on the right. 
/// Uncompleted rows are grey, and completed rows are green.
/// </summary>
public class ObjectiveRow : LayoutPanel
{
    private CheckBox checkbox;
    private TextWrapper text;
    private FlatImageButton infoButton;

    private Objective objective;    // The objective associated with this row. Used for changing between pass/fail
    private Color highlightColor;   // In the stripey pattern, indicates which rows are highlighted
    private Color flashColor;       // Color that flashes when objective's state is completed
    private Color badFlashColor;    // Color that flashes when objective's state is incomplete
    public bool alreadyComplete;    // Whether or not it was already complete. If false, when complete the border will flash, etc.

    private string[] inserts;

    #region Style / UI
    public override void CreateUI()
    {
        base.CreateUI();

        Horizontal()
            .DisableChildForceExpandHeight()
            .ChildAlignment(TextAnchor.MiddleLeft)
            .Padding(12, 12, 0, 0)
            .Height(50, true)
            .FlexibleHeight(1);

        // Set checkbox object reference, and layout
        OpenStyle(StyleSheet.CheckBox);
        Add(out checkbox)
            .Interactable(false)
            .Width(26)
            .Height(26)
            .Finish(); // Return Layout panel
        CloseStyle();

        OpenStyle(StyleSheet.ObjectiveRow);
        Add(out text)
            .Alignment(TextAlignmentOptions.MidlineLeft)
            .Margin(12, 12, 0, 0)
            .Width(219)
            .FlexibleWidth(1000000f)
            .Height(50, true)
            .FlexibleHeight(1)
            .Finish();
        CloseStyle();

		// Set info button object reference, and layout
		OpenStyle(StyleSheet.InfoButton);
        Add(out infoButton)
            .Image("info", 0.6f)
            .OnHoverOver(OnHoverOver)
            .OnHoverOut(OnHoverOut)
            .Width(26)
            .Height(26)
            .Finish(); // Return Layout panel
        CloseStyle();
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.ObjectiveRow);
        highlightColor = style.backgroundColor;
        flashColor = style.toggleOnColor;
        badFlashColor = Utility.ColorFromHex(0x994747FF);
        base.Style();
        CloseStyle();
    }
    #endregion

    /// <summary>
    /// Sets the objective. If this objective
    /// is to be already complete, does not perform any of the "animations" that appear when the objective
    /// is completed during play (i.e. flashes). This is used when it first pops into existence from a previous instance.
    /// </summary>
    /// <param name="objective">Objective.</param>
    /// <param name="alreadyChecked">If set to <c>true</c>, already checked.</param>
    internal void SetObjectiveRenderThread(Objective objective, bool alreadyChecked)
    {
        gameObject.SetActive(true);
        this.objective = objective;

        // Cached inserts are cleared on the model thread, where UpdateText reads and fills them,
        // so the next lookup for the new objective fetches fresh values instead of reusing the
        // previous objective's.
        ModelThread.Do(() =>
        {
            inserts = null;
        });

        // Blank the text at once so a pooled row never shows the previous objective's text while
        // the model-thread lookup is pending.
        text.Text(string.Empty); // Clear text first
        UpdateText();

        // If no conditions, we never want the checkbox to be shown. e.g. tutorial instructions are 'objectives' too
        if (objective.conditions == null)
        {
            checkbox.gameObject.SetActive(false);
        }
        else
        {
            checkbox.gameObject.SetActive(true);
            checkbox.SetChecked(alreadyChecked, false); // Set as checked (true), no transitions. Also set value to alreadyChecked.
        }

        // The info button only appears when a tooltip string exists under the objective id plus
        // ".tooltip".
        infoButton.gameObject.SetActive(SS.Exists(objective.id + ".tooltip"));

        // Recorded after the check box is set, so a later SetComplete with the same value produces
        // no sound or flash.
        alreadyComplete = alreadyChecked;
    }

    // Updates the text, looking up any inserts on the model thread
    public void UpdateText()
    {
        // Some objectives contain variables in their text and so we need to look them up in renderthread
        var cachedObjective = objective;
        var id = cachedObjective.id;
        ModelThread.Do(() =>
        {
            bool changed;
            // Inserts are recomputed only when the objective reports a change or nothing is cached
            // yet; otherwise the cached array is reused.
            if (cachedObjective.HasInserts(out changed))
            {
                // if there was a change (or we don't have a cached value), update it
                if (changed || inserts == null)
                {
                    inserts = cachedObjective.GetInserts(ModelThread.model);
                }

                // Captured into a local so the render-thread closure uses this array even if a
                // later model-thread pass replaces the field.
                var cachedInserts = inserts;
                RenderThread.Do(() =>
                {
                    text.Text(SS.Get(id, cachedInserts));
                });
            }
            else
            {
                // Localize the text key... (such as "switchboot.conditions.all_used")
                RenderThread.Do(()=>
                {
                    text.Text(SS.Get(id));
                });
            }
        });
    }

    internal void SetBackgroundHighlight(bool v)
    {
        if (v)
            background.color = highlightColor;
        else
            background.color = highlightColor.SetAlpha(0);
    }

    /// <summary>
    /// Only a change of state reacts: true after false plays the complete sound and green flash,
    /// false after true plays the incomplete sound and red flash, and a repeated value does
    /// nothing.
    /// </summary>
    internal void SetComplete(bool value)
	{
        if (objective.conditions == null)
            return;

        if (value && !alreadyComplete)
        {
            alreadyComplete = true;
            checkbox.SetChecked(true, false);
            // Sound and flash are skipped while the row is hidden, but the check state is still
            // updated, so reopening shows the right box.
            if (gameObject.activeInHierarchy)
            {
                SingletonPrefab<Backbone>.instance.PlaySound("objective_complete");
                UITransitions.Flash(background, flashColor, 0.2f);
            }
        }
        else if (!value && alreadyComplete)
        {
            // Play a sound and flash the bad color
            alreadyComplete = false;
            checkbox.SetChecked(false, false);
            if (gameObject.activeInHierarchy)
            {
                SingletonPrefab<Backbone>.instance.PlaySound("objective_incomplete");
                UITransitions.Flash(background, badFlashColor, 0.2f);
            }
        }
    }

    #region Tooltip Handling
    private void OnHoverOver()
    {
        // Registers this row before the text is ready, since the tooltip text arrives later from
        // the render thread.
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);
        ModelThread.Do(() =>
        {
            bool changed;
            if (objective.HasInserts(out changed))
            {
                // Inserts are fetched fresh here and not cached, so the tooltip always reflects
                // current model values.
                var inserts = objective.GetInserts(ModelThread.model);
                RenderThread.Do(() =>
                {
                    SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(SS.Get(objective.id + ".tooltip", inserts), this);
                });
            }
            else
            {
                RenderThread.Do(() =>
                {
                    SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(SS.Get(objective.id + ".tooltip"), this);
                });
            }
        });

        // didHover is set directly from the render thread, outside ModelThread.Do, and only when a
        // model exists.
        if(ModelThread.model != null)
            ModelThread.model.playerData.scenario.didHover = true;
    }

    private void OnHoverOut()
    {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }
    #endregion
}
