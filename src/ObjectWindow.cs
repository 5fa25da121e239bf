/*
 * Inspection window for a single game object. It has a title bar with a portrait, an editable
 * name, the spec name and pick-up and close buttons, followed by a stack of component panels.
 * SetObject stores the object and calls UpdateValues, which reads the data on the model thread,
 * applies text and portrait on the render thread, and passes the object to every component. If the
 * object has left the game world, the window follows a redirect or dismisses itself. Closing goes
 * through the window manager, and PostDismiss returns the window to the manager's pool. The window
 * also keeps a registry of listeners, keyed by event name and held by weak reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using WindowComponents;

public class ObjectWindow : LayoutPanel, IWindow, IPointerDownHandler {
	private HoverTextWrapper nameText;
	private HoverTextWrapper typeText;
	private InputWrapper nameInput;
	private ObjectButton portrait;

    public bool dismissable {
        get { return true; }
    }

    public bool immobile {
        get { return false; }
    }

    /// <summary>
    /// The object being shown. It is set through SetObject and cleared in PostDismiss.
    /// </summary>
    public ObjectData currentObject;
	public ObjectData swapObject;

    private LayoutPanel componentContainer; 
    private List<IWindowComponent> components;

    private FlatImageButton dismissButton;
    private FlatImageButton pickUpButton;
	
	public override void CreateUI()
	{
		base.CreateUI();
        Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Width(295).Anchor(AnchorPresets.BottomLeft).Pivot(PivotPresets.LowerLeft);
        // The instance ID makes the id unique per window, so each open window passes its own id to
        // ModelThread.Do and RenderThread.Do.
        id = "ObjectWindow" + GetInstanceID();
        ScaleBy(UIKit.ScaleType.ScreenHeight);

        OpenStyle(StyleSheet.WindowTopLine).
            Add<BackgroundImage>().FixedHeight(2).Anchor(AnchorPresets.VertStretchLeft).Finish().
        CloseStyle();

        // Title bar layout: a 73-wide portrait, then a 222-wide drag area. The drag area holds the
        // name input and the name label in the same spot, the spec name, and pick-up and close
        // buttons stacked at the right edge. Double-click renames the object and dragging moves
        // the window.
        OpenStyle(StyleSheet.TitleBar).
        OpenStyle(StyleSheet.PortraitBar).
            Add<LayoutPanel>().Horizontal().Height(73).
            OpenStyle(StyleSheet.Portrait).
            Add(out portrait).RemoveText().
                OnClick(OnPortraitClick).
                OnHoverOver(OnPortraitEnter).
                OnHoverOut(OnPortraitExit).
                Width(73).Finish().
            CloseStyle().
            Add<DragButton>().
                OnDoubleClick(Rename).
                Drag(Drag).
                Width(222).
                OpenStyle(StyleSheet.ObjectWindowName).
                    Add(out nameInput).SetCharLimit(Parameters.values.nameMaxLength).OnFinished(OnChangeName).
                        Alignment(TextAlignmentOptions.Left).Margin(11, 10, 5, 32).
                        Anchor(AnchorPresets.BottomStretch).Width(194).Finish().
                    Add(out nameText).TruncateWithHover().
                        Alignment(TextAlignmentOptions.Left).Margin(11, 10, 0, 27).
                        Anchor(AnchorPresets.BottomStretch).Width(194).Finish().
                CloseStyle().
                OpenStyle(StyleSheet.ObjectWindowType).
                    Add(out typeText).TruncateWithHover().
                        Alignment(TextAlignmentOptions.Left).Margin(11, 10, 0, 7).
                        Anchor(AnchorPresets.TopStretch).Pivot(PivotPresets.TopStretch).Height(32).Width(194).Finish().
                CloseStyle().
                OpenStyle(StyleSheet.DismissButton).
                    Add(out pickUpButton).Image("grab_circle", 0.4f).
                        OnClick(PickUp).
                        Anchor(AnchorPresets.VertStretchRight).Pivot(PivotPresets.MiddleRight).X(-22).Y(-15).Finish().
                    Add<FlatImageButton>().Image("close", 0.4f).
                        OnClick(Dismiss).
                        Anchor(AnchorPresets.VertStretchRight).Pivot(PivotPresets.MiddleRight).X(-22).Y(15).Finish().
                CloseStyle().
            Finish().
        Finish().
        CloseStyle().
        CloseStyle();

        // Every component receives the current object in UpdateValues and a PostDismiss call, in
        // this list order.
        components = new List<IWindowComponent>();
        components.Add(Add<Staff>());
        components.Add(Add<StickerGridSpec>());
        components.Add(Add<ConnectTo>());
        components.Add(Add<ContentsGrid>());
        components.Add(Add<Chemistry>());
        components.Add(Add<Animal>());
        components.Add(Add<Entrance>());
        components.Add(Add<Guest>());
        components.Add(Add<VendingMachine>());
        components.Add(Add<Podium>());
        components.Add(Add<Autofeeder>());

        foreach(var component in components)
        {
            component.Finish();
        }
        // The name input starts hidden; Rename swaps it in place of the name label.
        nameInput.gameObject.SetActive(false);
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
	}

	public override void Style()
	{
		base.Style();
	}

	public override void Dismiss()
	{
		Backbone.instance.gameUI.windowManager.DismissSingleWindow(this);
	}

	/// <summary>
	/// Clears the object, returns this window to the manager's pool and removes it from the active
	/// list, then lets each component reset.
	/// </summary>
	public void PostDismiss()
	{
		currentObject = null;    
        Backbone.instance.gameUI.windowManager.objectWindowPool.ReturnToPool(this);
        Backbone.instance.gameUI.windowManager.activeObjectWindows.Remove(this);

        foreach(var component in components) component.PostDismiss();
	}

	private void PickUp()
	{
        // Captured at click time so the queued pick-up acts on the object shown then, even if the
        // window switches objects before the model thread runs.
        var objectToPickUp = currentObject;
        ModelThread.Do(() => 
        {
            ModelThread.model.playerData.handData.AttemptPickUp(objectToPickUp, NoTool.instance);
        });
	}

    public void SetObject(ObjectData o)
    {
        currentObject = o;
        portrait.data = null; //make sure to clear this because ObjectButton is pooled so it might be holding the details of someone else
        UpdateValues();
    }

    public void UpdateValues()
	{
        if (currentObject != null)
        {
            // Local copy of the object; on the model thread it may be replaced by a redirect
            // target.
            var cachedObject = currentObject;
            ModelThread.Do(id, () => 
            {
                //See if the thing we're looking at has been removed from the game world, if so
                //try to find a replacement
                bool replaceObjectWithCachedOnRenderThread = false;
                // An object that is dead or outside the game world is swapped for its redirect if
                // one exists. Otherwise the window is dismissed on the render thread and nothing
                // else is read.
                if(!cachedObject.isAlive || !cachedObject.inGameWorld)
                {
                    // TryGetRedirect writes into the captured local, so the data read below and
                    // the component updates use the replacement.
                    if(cachedObject.TryGetRedirect(out cachedObject))
                    {
                        replaceObjectWithCachedOnRenderThread = true;
                    } 
                    else
                    {
                        RenderThread.Do(id, () => 
                        {
                            Dismiss();
                        });
                        return;
                    }
                }
                //Get our data
                var data = new ObjectButton.Data(cachedObject);
                var name = cachedObject.name;
                var specName = cachedObject.GetSpecDisplayName();
                var cachedObjectIsEntrance = cachedObject.entrance != null;

                //Render the data if applicable
                RenderThread.Do(id, () => 
                {
                    if(replaceObjectWithCachedOnRenderThread)
                    {
                        // SetObject makes the replacement current and runs UpdateValues again,
                        // which reads that object afresh.
                        SetObject(cachedObject);
                    }
                    nameText.Text(name);
                    typeText.Text(specName);
                    portrait.SetData(data);
                    // The pick-up button is hidden for entrances and shown for every other object.
                    if (cachedObjectIsEntrance)
                        pickUpButton.gameObject.SetActive(false);
                    else
                        pickUpButton.gameObject.SetActive(true);
                });

                //Update our component windows
                foreach (var component in components)
                {
                    // Components are updated on the model thread, after the render work above has
                    // been queued.
                    component.UpdateValues(cachedObject);
                }			
            });
        }
        else
        {
            // Without an object the window closes itself.
            this.Dismiss();
        }
	}

	private void Drag(Vector2 delta)
	{
		// Adds the drag delta and rounds the position, then has the window manager clamp and unpin
		// the window.
		rectTransform.anchoredPosition = (rectTransform.anchoredPosition + delta).Round();
		Backbone.instance.gameUI.windowManager.Clamp(this);
		Backbone.instance.gameUI.windowManager.UnpinWindow(this);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// A pointer press anywhere in the window brings it in front of the others.
		Backbone.instance.gameUI.windowManager.BringToFront(this);
	}

	private void Rename()
	{
		// Swaps the label for the input and seeds the input with the label's current text, so
		// editing starts from the shown name.
		nameInput.gameObject.SetActive(true);
		nameText.gameObject.SetActive(false);
		nameInput.Select();
		nameInput.Text(nameText.text.text);
	}

	private void OnChangeName(string newName)
	{
        if(currentObject != null)
        {
            var cachedObject = currentObject;
            ModelThread.Do(() => 
            {
                // The name is passed through UppercaseAllFirsts on the model thread, and the same
                // string is later written back to the label.
                newName = newName.UppercaseAllFirsts();
                cachedObject.SetName(newName);
                RenderThread.Do(() => 
                {
                    // After saving, the input is hidden, the label shows the new name, and the
                    // naming achievement is set.
                    nameInput.gameObject.SetActive(false);
                    nameText.Text(newName);
                    nameText.gameObject.SetActive(true);
                    Backbone.instance.storefront.SetAchievement("name_something");
                });
            });
        }
	}

	private void OnPortraitClick(ObjectData obj)
    {
        Backbone.instance.worldCamera.CenterOnObject(obj);
    }

    public void OnPortraitEnter(ObjectData o)
    {
        // Uses the same guard as OnPortraitExit, so highlight adds and removes happen under the
        // same conditions.
        if(currentObject != null && o != null)
        {
            Backbone.instance.gameUI.highlightManager.AddHighlight(o);
        }
    }

    public void OnPortraitExit(ObjectData o)
    {
        if(currentObject != null && o != null)
        {
            Backbone.instance.gameUI.highlightManager.RemoveHighlight(o);
        }
    }

	public void OnOpen()
	{
	}

	#region Event Registration

    /// <summary>
    /// Maps an event name to its registered listeners. A list is created on first registration and
    /// pruned of dead entries whenever it is read.
    /// </summary>
    private Dictionary<string, List<WeakListener>> _listeners = new Dictionary<string, List<WeakListener>>();
    /// <summary>
    /// Pairs a weakly referenced listener with a strongly held handler. Whether the listener is
    /// still alive decides whether its handler runs.
    /// </summary>
    private class WeakListener
    {
        public readonly WeakReference Listener;
        public readonly object Handler;

        public WeakListener(object listener, object handler)
        {
            Listener = new WeakReference(listener);
            Handler = handler;
        }

        public bool IsAlive
        {
            get { return Listener.IsAlive && Listener.Target != null; }
        }
    }

    /// <summary>
    /// Returns null for an event name that was never registered. Otherwise it removes dead
    /// listeners in place and returns that same list.
    /// </summary>
    private List<WeakListener> GetLiveListeners(string eventName)
    {
        if (!_listeners.ContainsKey(eventName))
        {
            return null;
        }

        List<WeakListener> listeners = _listeners[eventName];
        // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            var listenerReference = listeners[i];
            if (!listenerReference.IsAlive)
            {
                // Prune the listener from our list if it has been destroyed
                Debug.Log("Dead listener");
                listeners.RemoveAt(i);
            }
        }
        return listeners;
    }

    /// <summary>
    /// Registering the same listener and event twice adds two entries, so its handler then runs
    /// twice per Do call.
    /// </summary>
    public void RegisterDo(object listener, string eventName, Action handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void Do(string eventName)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);
        if (listeners != null)
        {
            // Make a copy list in case data in the original list changes during the iteration
            foreach (WeakListener listener in new List<WeakListener>(listeners))
            {
                // Only Action handlers are invoked; a handler of any other type just logs a
                // warning.
                if (listener.Handler is Action)
                {
                    (listener.Handler as Action)();
                }
                else
                {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + listener.Listener.Target + "'");
                }
            }
        }
    }

    private void AddListener(string eventName, object listener, object handler)
    {
        if (!_listeners.ContainsKey(eventName))
        {
            _listeners[eventName] = new List<WeakListener>();
        }

        _listeners[eventName].Add(new WeakListener(listener, handler));
    }

    public void ClearAllListeners()
    {
        _listeners.Clear();
    }

    protected override void OnDestroy()
    {
        // Clearing on destroy drops every handler reference along with the window.
        ClearAllListeners();
        base.OnDestroy();
    }
    #endregion
}
