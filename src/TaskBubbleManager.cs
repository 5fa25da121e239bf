/*
 * Keeps pooled task bubbles matched to tasks. Assign and Unassign queue their work onto the render
 * thread. Each UpdateValues call turns a limited number of queued tasks into bubbles, decides
 * visibility from the tool and toolbar state, and refreshes a few bubbles round-robin. The
 * dictionary and the list hold the same live bubbles: they are added together in UpdateValues and
 * removed together in Unassign, while the queue holds tasks that do not have a bubble yet.
 * currentValue records whether bubbles are shown and is passed to each new bubble.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using static Tasking;

public class TaskBubbleManager : UIObject
{
    ObjectPoolContainer pool;
    Dictionary<Task, TaskBubble> taskBubbleByTask = new Dictionary<Task, TaskBubble>();
    List<TaskBubble> taskBubbleList = new List<TaskBubble>();
    Queue<Task> tasksToAssign = new Queue<Task>();

    BubblePositioner bubbleParent;

    public bool currentValue;
    int updateCounter;
    int updatesPerTick;

    public override void CreateUI()
    {
        Add(out pool, null)
         .SetCreateMethod(CreateTaskBubble)
         .Finish();
        bubbleParent = Backbone.instance.worldUI.bubbleParent;
        // Clamped to 1 to 10, so a setting of 25 gives 10 and 0 gives 1.
        updatesPerTick = Mathf.Clamp(Parameters.values.bubblesToUpdatePerTick, 1, 10);
    }

    public override void Style()
    {
        //nothing
    }

    public void UpdateValues()
    {
        // At most this many queued tasks get bubbles per call, and the rest wait for later calls.
        // A value of 0 or less assigns none.
        int bubblesLeftToAssignThisFrame = Parameters.values.taskBubblesToAssignPerFrame;
        while (tasksToAssign.Count > 0 && bubblesLeftToAssignThisFrame > 0)
        {
            var task = tasksToAssign.Dequeue();
            var bubble = pool.GetInstance<TaskBubble>();
            // A new bubble takes the current interactable state, because SetBubblesInteractable
            // only reaches bubbles that already exist.
            bubble.SetInteractable(Backbone.instance.worldUI.AreBubblesInteractable());
            bubble.Assign(task, currentValue);
            taskBubbleByTask[task] = bubble;
            taskBubbleList.Add(bubble);
            bubbleParent.AssignBubble(bubble);
            bubblesLeftToAssignThisFrame--;
        }

        // Bubbles are hidden when the place tool holds a spec without an item box, or when the
        // toolbar flag is set. Because && binds before ||, the toolbar flag hides them with any
        // tool.
        if (Backbone.instance.control.currentTool == PlaceTool.instance
            && PlaceTool.instance.currentSpec.itemBox == null
            || Backbone.instance.gameUI.topRightBar.currentTaskBubbleValue)
        {
            // Toggle runs only on a change, so bubbles are not switched every call.
            if (currentValue == true)
                Toggle(false);
        }
        else
        {
            if (currentValue == false)
                Toggle(true);
        }

        try
        {
            if (taskBubbleList.Count > 0)
            {
                // With 5 bubbles and 3 per tick, one call updates 0, 1 and 2. The next updates 3
                // and 4, reaches 5, resets to 0 and stops. The call after that starts at 0 again.
                // The same reset covers a list that shrank below the counter.
                for (int i=0; i < updatesPerTick; i++)
                {
                    if (updateCounter >= taskBubbleList.Count)
                    {
                        updateCounter = 0;
                        break;
                    }
                    else if (updateCounter < 0)
                    {
                        updateCounter = 0;
                    }

                    taskBubbleList[updateCounter].UpdateValues();
                    updateCounter++;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error doing TaskBubbleManager.UpdateValues()", e));
            // The counter is reset so the next call starts again from the first bubble.
            updateCounter = 0;
        }

    }

    private TaskBubble CreateTaskBubble()
    {
        // Three styles are opened around the bubble's creation and closed the same number of
        // times.
        UIKit.OpenStyle(StyleSheet.Global);
        UIKit.OpenStyle(StyleSheet.GameUI);
        UIKit.OpenStyle(StyleSheet.TaskBubble);
        TaskBubble bubble;

        Add(out bubble, null).Finish();

        UIKit.CloseStyle();
        UIKit.CloseStyle();
        UIKit.CloseStyle();

        return bubble;
    }

    internal void Assign(Task task)
    {
        // Enqueueing happens on the render thread, where the queue is read and changed.
        RenderThread.Do(() =>
        {
            tasksToAssign.Enqueue(task);
        });

    }

    internal void Unassign(Task task)
    {
        RenderThread.Do(() =>
        {
            if (taskBubbleByTask.TryGetValue(task, out TaskBubble bubble))
            {
                // The task is cleared before the fade so pending updates stop. The map and list
                // entries are removed at once, but the bubble returns to the pool only when the
                // fade ends.
                bubble.Unassign();
                bubble.FadeOut(() =>
                {
                    bubbleParent.RemoveBubble(bubble);
                    pool.ReturnToPool(bubble);
                });
                taskBubbleByTask.Remove(task);
                taskBubbleList.Remove(bubble);
            }
            else
            {
                // A task that is still queued is removed by rebuilding the queue without it,
                // keeping the order of the others.
                if (tasksToAssign.Contains(task))
                {
                    Queue<Task> tempQueue = new Queue<Task>();
                    foreach (var a in tasksToAssign)
                    {
                        if (a != task)
                        {
                            tempQueue.Enqueue(a);
                        }
                    }

                    tasksToAssign = tempQueue;
                }
                else
                {
                    Debug.LogWarning("Warning: Could not find task bubble for that task on this object. " + task.ToString());
                }
            }

        });


    }

    internal void Toggle(bool value)
    {
        foreach (TaskBubble t in taskBubbleByTask.Values)
        {
            t.ShowHide(value);
        }

        // Recorded after the loop and passed to bubbles assigned later.
        currentValue = value;

    }

    internal void SetBubblesInteractable(bool value)
    {
        foreach (TaskBubble t in taskBubbleByTask.Values)
        {
            t.SetInteractable(value);
        }
    }
}
