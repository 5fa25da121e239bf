/*
 * Counts how often an attraction is viewed. From usesBeforeDirty views on, it registers a cleaning
 * task and reports a dirtiness level to the view. A finished cleaning task resets the count, and
 * guests who view it far beyond the limit get a negative thought.
 */
using UnityEngine;
using Newtonsoft.Json;

public class NeedsCleaningData : ObjectDataChild
{
    public int viewCount;

    NeedsCleaningSpec spec;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<ObjectData>(this, Events.Clean, Clean);
        o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        spec = o.GetSpec().needsCleaning;
    }

    void PostLoad()
    {
        CheckDirty();
    }

    void AddedToGameWorld()
    {
        CheckDirty();
    }

    void AttractionViewedBy(ObjectData viewingObject)
    {
        viewCount++;
        CheckDirty();
        // The disgust threshold is usesBeforeDirty times the game's too-dirty multiplier, and only
        // guest viewers react.
        if (viewCount > spec.usesBeforeDirty * o.model.gameParameters.GetTooDirtyMultiplier() && viewingObject.guest != null)
        {
            viewingObject.guest.AddThought(-1, SS.Get("isDisgusting", o.name));
        }
    }

    void CheckDirty()
    {
        // Runs on every view at or past the limit, and also after load and on entering the world.
        if (viewCount >= spec.usesBeforeDirty)
        {
            o.model.tasking.RegisterTask(new Tasking.Task(o, Events.Clean, "cleaning", Events.Clean, "27_sponge", 0, 1f));
            UpdateDirtyness();
        }
    }

    /// <summary>
    /// Marks the object as being cleaned and starts the cleaning task on the object that found it,
    /// using the spec's cleaning difficulty.
    /// </summary>
    void Clean(ObjectData taskfinder)
    {
        o.Do<bool>(Events.BeingCleaned, true);
        taskfinder.Do<string,int,int,string>(Events.StartTask, FBXSpec.CleanAnimation, 600, spec.cleaningDifficulty, "cleaning");
    }

    void TaskFinished(string taskId, ObjectData taskfinder)
    {
        o.Do<bool>(Events.BeingCleaned, false);
        viewCount = 0;
        UpdateDirtyness();
        o.model.tasking.MarkTaskComplete(o, taskId);
    }

    void RemovedFromGameWorld()
    {
        o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
    }

    void EditVisualObject(VisualObject vo)
    {
        vo.SetDirtyness(GetDirtyness());
    }

    void UpdateDirtyness()
    {
        o.Do<float>(Events.SetDirtyness, GetDirtyness());
    }

    /// <summary>
    /// Zero below the limit, rising to 1 at twice the limit; for example, limit 10 and 15 views
    /// give about 0.5. The .001 makes a count exactly at the limit report just above zero.
    /// </summary>
    float GetDirtyness()
    {
        return Mathf.Clamp01(((float)viewCount-spec.usesBeforeDirty+.001f) / ((float)spec.usesBeforeDirty));
    }
}
