/*
 * Shows a world-space bubble for one task: an item model, prevented and assigned badges, a skill
 * icon, a progress bar and a background that changes with priority. The bubble copies the world
 * camera's rotation every frame. Assign binds a task and sizes the bubble. UpdateValues reads task
 * state on the model thread, then applies it and builds the tooltip text on the render thread.
 * Unassign clears the task so later updates do nothing. Hovering shows the tooltip, plus a
 * per-species summary for feeding tasks, and clicking toggles the task's priority.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using static Tasking;
using TMPro;

public class TaskBubble : Panel, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IBubble
{
    ImageWrapper task, prevent, assigned;
    ModelWrapper model;
    ProgressBar taskProgress;
    ImageWrapper skillNumber;

    Task assignedTask;
    ObjectData cachedObject;
    GoTweenChain fadeTween;

    /// <summary>
    /// The alpha a bubble rests at and fades in to. At 1, a fade-in ends fully opaque.
    /// </summary>
    static float FadedAlpha = 1f;

    string tooltip;

    bool _important;
    bool showImportantTooltip;
    /// <summary>
    /// The setter swaps the background between "bubble" and "bubble_prioritised" only when the
    /// value changes. Style sets plain "bubble" without touching _important.
    /// </summary>
    bool important
    {
        get { return _important; }
        set
        {
            if (_important != value)
            {
                _important = value;
                Image("bubble" + (_important ? "_prioritised" : string.Empty));
            }
        }
    }

    public override void CreateUI()
    {
        base.CreateUI();
        rectTransform.localScale = Vector3.one * WorldUI.ScaleFactor;
        // This is the default size. Assign later overrides it with task.scale times bubbleSize.
        Pivot(UIAnchor.BottomCentre).FixedWidth(Parameters.values.bubbleSize).FixedHeight(Parameters.values.bubbleSize);

        Add(out model, null).Anchor(Vector2.one * 0.08f, Vector2.one * 0.92f).Finish();
        // prevent and assigned share the same lower-right anchor box, and UpdateValues never shows
        // both at once.
        Add(out prevent, null).BackgroundImage("prevent_v02").Anchor(new Vector2(0.63f, 0.12f), new Vector2(0.88f, 0.37f)).Finish();
        Add(out assigned, null).BackgroundImage("assign_v06").Anchor(new Vector2(0.63f, 0.12f), new Vector2(0.88f, 0.37f)).Finish();
        Add(out skillNumber, null).Anchor(0.61f, 0.95f, 0.66f, 1f).Finish();
        OpenStyle(StyleSheet.TaskProgressBar);
        Add(out taskProgress, null).Padding(2).Anchor(UIAnchor.BottomCentre).Pivot(UIAnchor.BottomCentre).FixedHeight(14).FixedWidth(81).FixedY(-46).Finish();
        CloseStyle();

        canvasGroup.alpha = FadedAlpha;
    }

    public override void Style()
    {
        base.Style();
        Image("bubble");
    }

    void Update()
    {
        // Copying the camera's rotation keeps the bubble facing the camera.
        transform.eulerAngles = Backbone.instance.worldCamera.cameraInstance.transform.eulerAngles;
    }

    public void UpdateValues()
    {
        if (assignedTask == null)
        {
            return;
        }

        // The task is copied so the closure uses the task assigned now. The closure checks isAlive
        // again because the task may die before it runs.
        var cachedTask = assignedTask;


        ModelThread.Do(() =>
        {
            if (cachedTask == null || !cachedTask.isAlive) { return; }
            var taskPrevented = cachedTask.IsPrevented();
            var taskfinder = cachedTask.GetNameOfTaskfinder();
            if (cachedTask.taskfinderTag == null)
            {
                // A missing tag is logged and the update is abandoned, so the bubble keeps its
                // previous display.
                Debug.LogException(new Exception("taskfinderTag is null in TaskBubble.UpdateValues()"));
                return;
            }

            string info;
            var item = cachedTask.item;
            string color = string.Empty;
            if (item != null)
            {
                color = Backbone.instance.store.allObjectSpecs[item].item.color;
                // The item name is coloured with its spec's colour and inserted into the
                // "<tag>.taskinfo" string. For example, tag "feeding" gives the key
                // "feeding.taskinfo".
                info = SS.Get(cachedTask.taskfinderTag + ".taskinfo", SS.Get(item).ColoriseText(color));
            }
            else
            {
                info = SS.Get(cachedTask.taskfinderTag + ".taskinfo");
            }

            var skillNumberInt = cachedTask.skillNumber;
            // A skill number n appends the "skill_n_Insert" requirement text. Zero or less appends
            // nothing, and later hides the skill icon.
            if (skillNumberInt > 0)
            {
                info += " " + SS.Get("taskRequiresSkill", SS.Get("skill_" + skillNumberInt + "_Insert"));
            }

            float progress = cachedTask.GetProgress();

            // Set on the model thread. GetObjectData returns it.
            cachedObject = cachedTask.parent;

            var prioritised = cachedTask.isPrioritised;



            RenderThread.Do(() =>
            {
                // Each widget block has its own try, so a null widget is logged without stopping
                // the blocks after it.
                try
                {
                    if (item != null)
                    {
                        model.gameObject.SetActive(true);
                        model.Model(item);
                    }
                    else
                    {
                        model.gameObject.SetActive(false);
                    }
                }
                catch (NullReferenceException) { Debug.LogException(new Exception("TaskBubble-Model must be null")); }

                try
                {
                    // A progress of exactly 0 hides the bar.
                    if (progress == 0)
                    {
                        taskProgress.gameObject.SetActive(false);
                    }
                    else
                    {
                        taskProgress.gameObject.SetActive(true);
                        taskProgress.SetProgress(progress);
                    }
                }
                catch (NullReferenceException) { Debug.LogException(new Exception("TaskBubble-taskProgress must be null")); }

                try
                {
                    // "Prevented" is shown only when nobody has picked up the task. That case also
                    // sets showImportantTooltip false, which drops the priority line and the feed
                    // list. In the other case, a missing taskfinder is shown as "nobody".
                    if (taskPrevented != null && taskfinder == null)
                    {
                        tooltip = info + "\n\n" + taskPrevented.ColoriseText(AnimalStats.negColor);
                        showImportantTooltip = false;
                        prevent.gameObject.SetActive(true);
                        assigned.gameObject.SetActive(false);
                    }
                    else
                    {
                        showImportantTooltip = true;
                        prevent.gameObject.SetActive(false);
                        if (taskfinder != null)
                        {
                            assigned.gameObject.SetActive(true);
                        }
                        else
                        {
                            taskfinder = SS.Get("nobody");
                            assigned.gameObject.SetActive(false);
                        }
                        tooltip = info + "\n\n" + SS.Get("taskAssignedTo", taskfinder);
                    }
                }
                catch (NullReferenceException) { Debug.LogException(new Exception("TaskBubble-prevent or assigned must be null")); }

                var skillColor = AnimalStats.GetColorBySkillNumber(skillNumberInt);

                if (skillNumberInt > 0)
                {
                    skillNumber.gameObject.SetActive(true);
                    skillNumber.BackgroundImage("skill_" + skillNumberInt);
                }
                else
                {
                    skillNumber.gameObject.SetActive(false);
                }

                // Going through the property means the background image changes only when the
                // priority flips.
                important = prioritised;
                
            });
        });
    }

    internal void SetInteractable(bool value)
    {
        // With blocksRaycasts off, the pointer passes through, so clicks and hovers stop reaching
        // this bubble.
        canvasGroup.blocksRaycasts = value;
    }

    internal void ShowHide(bool value)
    {
        gameObject.SetActive(value);
    }

    /// <summary>
    /// The model fades over 0.33 s and the canvas over 0.3 s to 0, and the callback runs when the
    /// canvas tween completes. OnPointerExit(null) hides the tooltip immediately, which works
    /// because that handler ignores its argument.
    /// </summary>
    internal void FadeOut(Action callback)
    {
        model.FadeOut(0.33f);

        Go.to(canvasGroup, 0.3f, new GoTweenConfig().floatProp("alpha", 0f).setEaseType(GoEaseType.QuadInOut).onComplete((t) =>
        {
            if (callback != null)
            {
                callback();
            }
        }));

        OnPointerExit(null);
    }

    private float GetHeightFromCameraAngle()
    {
        //maintaining a constant FOV-position would take a lot of fiddling. They constant 2.5 value is fine for now I think.
        return 2.5f;
    }

    internal void Assign(Task task, bool currentlyVisible)
    {
        assignedTask = task;
        cachedObject = task.parent;
        // The size is task.scale times bubbleSize. For example, scale 0.5 with bubbleSize 80 gives
        // 40 by 40.
        FixedWidth(task.scale * Parameters.values.bubbleSize).FixedHeight(task.scale * Parameters.values.bubbleSize);

        if (currentlyVisible)
        {
            UpdateValues();
            canvasGroup.alpha = 0;
            Go.to(canvasGroup, 0.3f, new GoTweenConfig().floatProp("alpha", TaskBubble.FadedAlpha).setEaseType(GoEaseType.QuadInOut));
        }
        else
        {
            // A hidden bubble is left at alpha 1, so a later ShowHide(true) shows it at full alpha
            // without a fade-in.
            ShowHide(false);
            canvasGroup.alpha = 1;
        }
    }

    public void Hide()
    {
    }

    internal void Unassign()
    {

        // With no task, UpdateValues, ShowTooltip and clicks do nothing. cachedObject is kept.
        assignedTask = null;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // A null eventData is allowed here. FadeOut passes null into the exit handler, not this
        // one.
        if (eventData != null)
            eventData.Reset();

        // tooltip stays null until the first UpdateValues has reached the render thread, so
        // earlier hovers show nothing.
        if (tooltip != null)
        {
            ShowTooltip(false);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Backbone.instance.gameUI.tooltip.HideTooltip(this);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Priority is toggled on the model thread and the tooltip is then refreshed without
        // registering it again. UpdateValues is also called, to refresh the background.
        var cachedTask = assignedTask;
        ModelThread.Do(() =>
        {
            if (cachedTask != null)
            {
                cachedTask.isPrioritised = !cachedTask.isPrioritised;
                RenderThread.Do(() =>
                {
                    ShowTooltip(true);
                });
            }
        });

        UpdateValues();
        eventData.Reset();
    }

    void ShowTooltip(bool refreshOnly)
    {
        if (assignedTask != null)
        {
            // SetPreReference runs only on a fresh hover. A refresh after a click skips it.
            if (!refreshOnly)
                Backbone.instance.gameUI.tooltip.SetPreReference(this);

            var cachedTask = assignedTask;
            ModelThread.Do(() =>
            {
                var feedList = GetFeedListIfAny(cachedTask);
                RenderThread.Do(() =>
                {
                    // The tooltip is the cached task text, then any feed list, then the priority
                    // line.
                    Backbone.instance.gameUI.tooltip.SetTooltipLater(tooltip + feedList + ImportantTooltip(), this);
                });
            });
        }
    }

    /// <summary>
    /// Runs on the model thread. It returns empty unless showImportantTooltip is true and the task
    /// is "feeding" with a parent that has hosting.
    /// </summary>
    string GetFeedListIfAny(Task task)
    {
        if (!showImportantTooltip)
            return string.Empty;

        if (task.taskfinderTag == "feeding" && task.parent != null && task.parent.hosting != null)
        {
            string info = "\n";
            var carers = task.parent.hosting.GetObjectsHostedOnMe();
            var feedByType = new AutoDictionary<ObjectSpec, FeedData>();

            foreach (var carer in carers)
            {
                if (carer.animal != null)
                {
                    // An animal whose food type equals the task item adds its fedAmount and
                    // foodReq. For a "supplement" task, each animal that requires a supplement
                    // adds 1 to the total, and 1 to fed if daysUntilNextSupplement > 0. So three
                    // such animals, two with days left, give 2/3.
                    if (carer.animal.GetFoodType() == task.item)
                    {
                        // The entry returned by the indexer is changed in place, so this relies on
                        // the indexer supplying a FeedData for a spec it has not seen yet.
                        var data = feedByType[carer.GetSpec()];
                        data.howManyAnimals++;
                        data.howMuchFed += carer.animal.fedAmount;
                        data.howMuchTotalFeed += carer.animal.foodReq;
                    }
                    else if (task.item == "supplement")
                    {
                        if (carer.animal.RequiresSupplement())
                        {
                            var data = feedByType[carer.GetSpec()];
                            data.howManyAnimals++;

                            if (carer.animal.daysUntilNextSupplement > 0)
                            {
                                data.howMuchFed++;
                            }
                            data.howMuchTotalFeed++;
                        }
                    }
                }
            }

            foreach (var spec in feedByType.Keys)
            {
                var data = feedByType[spec];
                // Fully fed species are coloured with posColor, and others stay plain.
                if (data.howMuchFed == data.howMuchTotalFeed)
                {
                    // The GetIndent argument is the digit count of fed plus total plus one. For
                    // example, 12 of 15 gives 2 + 2 + 1 = 5.
                    info += ("\n" + SS.Get("feeding.feedList", data.howManyAnimals, SS.Get(spec.id), data.howMuchFed, data.howMuchTotalFeed, GetIndent(data.howMuchFed.ToString().Length + data.howMuchTotalFeed.ToString().Length + 1))).ColoriseText(AnimalStats.posColor);
                }
                else
                {
                    info += "\n" + SS.Get("feeding.feedList", data.howManyAnimals, SS.Get(spec.id), data.howMuchFed, data.howMuchTotalFeed, GetIndent(data.howMuchFed.ToString().Length + data.howMuchTotalFeed.ToString().Length + 1));
                }
            }

            return info;

        }

        return string.Empty;
    }

    int GetIndent(int characters)
    {
        // The result is 96 - 3 * characters, capped at 87. An input of 5 gives 81. The smallest
        // possible input, 3, gives exactly 87, so the cap only matters below 3.
        return Mathf.Min(96 - (characters * 3), 87);
    }

    private string ImportantTooltip()
    {
        if (showImportantTooltip)
        {
            // Reads the important property, so the text matches the priority last applied on the
            // render thread.
            return "\n\n" + SS.Get("taskImportant", SS.Get(important ? "importantTask" : "unimportantTask"));
        }

        return string.Empty;
    }

    public ObjectData GetObjectData()
    {
        return cachedObject;
    }

    public UIObject GetUIObject()
    {
        return this;
    }

    public int GetHeightPriority()
    {
        return 1;
    }

    public float GetLocalScale()
    {
        return 1; 
    }

    /// <summary>
    /// A per-species tally. Values are food amounts for normal feeding, or animal counts for
    /// supplements.
    /// </summary>
    class FeedData
    {
        public int howManyAnimals;
        public int howMuchFed;
        public int howMuchTotalFeed;
    }
}
