/*
 * Builds a UI layer that holds the bubble, thought and floating-text managers, and registers
 * itself on the Backbone singleton during CreateUI. UpdateValues refreshes bubbles only while no
 * main menu is shown. On its first two calls it also shows and then destroys a dummy text element.
 * Bubble interactivity is cached here and forwarded to the info and task bubble managers only when
 * it changes.
 */
using UnityEngine;

public class WorldUI : UIObject
{
    public static float ScaleFactor = 0.01f;

    public FloatTextManager floatTextManager;
    public ThoughtManager thoughtManager;
    public TaskBubbleManager taskBubbleManager;
    public InfoBubbleManager infoBubbleManager;
    public BubblePositioner bubbleParent;

    // This fixes a really annoying bug where certain graphics
    // (the buzzsaw being the only one right now) simply don't
    // show up. As far as I can tell, they are never initialized.
    // This will create a dud TextMeshPro preferably before any other
    // tmp is added.
    private int bugFixed = 0;
    TextWrapper graphicBugFixer;
    private bool bubblesInteractable = true;

	public bool pipeLinesOff = false;
    public override void CreateUI()
    {
        SingletonPrefab<Backbone>.instance.worldUI = this;
        Anchor(UIAnchor.Center).Pivot(UIAnchor.Center);

        Add(out bubbleParent).Finish();
        Add(out thoughtManager).Finish();
        Add(out infoBubbleManager).Finish();
        Add(out taskBubbleManager).Finish();
        Add(out floatTextManager).Finish();
        Add(out graphicBugFixer).Text(string.Empty).Finish();
    }

    public override void Style()
    {
    }

    public void UpdateValues()
    {
        // Bubble updates pause while the main menu exists and is active.
        if (SingletonPrefab<Backbone>.instance.mainMenu == null || !SingletonPrefab<Backbone>.instance.mainMenu.gameObject.activeSelf)
        {
            infoBubbleManager.UpdateValues();
            taskBubbleManager.UpdateValues();
            bubbleParent.UpdateBubbleWorldPositions();
		}

        // bugFixed moves through 0, 1 and 2: the first call gives the dummy text the content "s",
        // the second destroys it, and later calls do nothing.
        if (bugFixed == 0)
        {
            graphicBugFixer.Text("s");
            bugFixed = 1;
        }
        else if (bugFixed == 1)
        {
            Destroy(graphicBugFixer.gameObject);
            bugFixed = 2;
        }
    }

    internal void AssignToGameUI(ObjectData o)
    {
        // ignore floor spec
        if (o.HasSpec("floor") || o.HasSpec("wall"))
            return;

        infoBubbleManager.Assign(o);
    }

    internal void UnassignFromGameUI(ObjectData o)
    {
        infoBubbleManager.Unassign(o);
    }

    public void SetBubblesInteractable(bool value)
    {
        // The cached flag starts true, so a first call with true forwards nothing to the managers.
        if (bubblesInteractable != value)
        {
            bubblesInteractable = value;
            SetBubblesInteractableInternal(value);
        }
    }

    private void SetBubblesInteractableInternal(bool value)
    {
        infoBubbleManager.SetBubblesInteractable(value);
        taskBubbleManager.SetBubblesInteractable(value);
    }

    internal bool AreBubblesInteractable()
    {
        return bubblesInteractable;
    }
}
