/*
 * Shows a small panel next to the mouse that previews an interaction between a hovered object and
 * whatever is held, which is either a live object or a spec. SetObject stores the hovered object
 * and one held value, then calls UpdateValues. UpdateValues checks on the model thread that the
 * hovered object is still alive. If it is, the render thread loads the held thing into the
 * portrait and shows the panel, and each preview component gets the same three values.
 * HideChangeHover only clears the stored state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Events;
using ChangeHoverComponents;

public class ChangeHover : LayoutPanel
{
    TextWrapper nameText;
    private ModelWrapper portrait;
    private ObjectData hoverObject;
    private ObjectData objectInHand;
    private ObjectSpec specInHand;
    
    static Vector2 OffsetVector = new Vector2(-20f, 20f);
   
    private LayoutPanel componentContainer;

    private List<IChangeHoverComponent> components;

    public override void CreateUI()
    {
        base.CreateUI();
        id = "Change Hover";

        Vertical().Width(260).Anchor(AnchorPresets.TopLeft).Pivot(PivotPresets.LowerLeft).Z(-250);
        ScaleBy(UIKit.ScaleType.ScreenHeight);

        OpenStyle(StyleSheet.WindowTopLine).
            Add<BackgroundImage>().FixedHeight(2).Anchor(AnchorPresets.VertStretchLeft).Finish().
        CloseStyle();

        // Portrait strip, 75 high and stretched across the top, into which UpdateValues loads the
        // held object or spec.
        Add(out portrait).Anchor(AnchorPresets.HorStretchTop).Height(75).Finish();

        // A preferred-size vertical fit lets the panel's height follow the portrait plus whatever
        // the components add.
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // The components are kept in a list so UpdateValues can hand each of them the hover state.
        // Each is finished right after it is added.
        components = new List<IChangeHoverComponent>();
        components.Add(Add<AddObjectToTank>());

        foreach(var component in components)
        {
            component.Finish();
        }
    }

    public override void Style()
    {
        base.Style();
    }

    

    public void SetObject(ObjectData hoverObject, ObjectSpec specInHand)
    {
        // Skips the refresh when neither value changed, so repeated calls with the same pair queue
        // no model-thread work.
        if (this.hoverObject == hoverObject && this.specInHand == specInHand)
            return;
        this.hoverObject = hoverObject;
        this.specInHand = specInHand;
        // Clearing the other held value keeps at most one of object or spec set. For example,
        // SetObject(a, spec) followed by SetObject(a, obj) leaves specInHand null.
        this.objectInHand = null;
        UpdateValues();
    }

    public void SetObject(ObjectData hoverObject, ObjectData objectInHand)
    {
        if (this.hoverObject == hoverObject && this.objectInHand == objectInHand)
            return;
        this.hoverObject = hoverObject;
        this.objectInHand = objectInHand;
        this.specInHand = null;
        UpdateValues();
    }

    public void UpdateValues()
    {
        if (hoverObject != null)
        {
            UpdatePosition();

            // The fields are copied into locals so the queued closures see the values from this
            // call, even if SetObject or HideChangeHover changes the fields before the work runs.
            var cachedHoverObject = hoverObject;
            var cachedObjectInHand = objectInHand;
            var cachedSpecInHand = specInHand;

            if (cachedSpecInHand == null && cachedObjectInHand == null)
            {
                Debug.LogWarning("Warning: Trying to update ChangeHover but neither spec or object are assigned");
                HideChangeHover();
                return;
            }

            //Do the modifications of logic on the model thread
            ModelThread.Do(id, () =>
            {
                // A hovered object that is no longer alive is forgotten and the panel hidden,
                // instead of a preview being drawn.
                if (cachedHoverObject.isAlive)
                {
                    //Update our visual representation of ourselves.
                    RenderThread.Do(id, () =>
                    {
                        //Choose which clone what we're going to do the interaction preview on
                        if (cachedObjectInHand != null)
                            portrait.Model(cachedObjectInHand);
                        else
                            portrait.Model(cachedSpecInHand);
                        gameObject.SetActive(true);
                    });


                    // Components are updated from the model-thread callback, not from the
                    // render-thread one.
                    foreach (var component in components)
                    {
                        component.UpdateValues(cachedHoverObject, cachedObjectInHand, cachedSpecInHand);
                    }
                }
                else
                {
                    //Dismiss because we're hovering over an entrance or something.
                    RenderThread.Do(id, () =>
                    {
                        hoverObject = null;
                        gameObject.SetActive(false);
                    });
                }
            });
        }
        else
        {
            // With nothing hovered the panel is hidden at once, without queuing any thread work.
            gameObject.SetActive(false);
        }
    }

    internal void ShowChangeHover(ObjectData hostObject, ObjectSpec spec)
    {
        SetObject(hostObject, spec);
    }

    internal void ShowChangeHover(ObjectData hostObject, ObjectData objectInHand)
    {
        SetObject(hostObject, objectInHand);
    }

    /// <summary>
    /// Clears all three stored values. The next UpdateValues call then takes the null hoverObject
    /// branch and hides the panel.
    /// </summary>
    public void HideChangeHover()
    {
        hoverObject = null;
        objectInHand = null;
        specInHand = null;
    }

    private void UpdatePosition()
    {
        // follow the mouse
        Vector2 pos = Input.mousePosition;
        // Example: a mouse position of (500, 300) becomes an anchored position of (480, 320).
        pos += OffsetVector;
        rectTransform.anchoredPosition = pos;
    }

}
