/*
 * Opens, stacks and places windows inside a container inset from the screen edges. A window being
 * opened is activated and parked off screen for a few frames, then placed at the most top-right
 * spot that overlaps no other pinned window. Placement stacks windows downwards and then in
 * columns to the left. activeWindows holds the open windows and pinnedWindows holds the subset
 * that takes part in placement. Dismissing or unpinning runs TidyWindows, which places every
 * pinned window again and tweens each one from its old position.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindowManager : UIObject
{
    public ObjectivesWindow objectivesWindow;
    public StaffWindow staffWindow;
    public LedgerWindow ledgerWindow;
    public CashflowWindow cashflowWindow;

    public HashSet<ObjectWindow> activeObjectWindows = new HashSet<ObjectWindow>();

    private static Vector2 OUT_OF_BOUNDS = new Vector2(-1000, -1000);
    private static float DepthIncrement = -20f;
    private static float Gap = 20f;
    private static float EdgeGap = 30f;
    private static float ObjectiveToggleWidth = 59f;

    public ObjectPoolContainer objectWindowPool;

    public override void CreateUI()
    {
        // Setup container
        Anchor(UIAnchor.Center).Pivot(UIAnchor.Center);
        ScaleBy(UIKit.ScaleType.ScreenHeight);

        // Left and right insets are scaled horizontally, and the width below is the scaled native
        // width minus both. The height is 894 minus an EdgeGap of 30 at each end, which gives 834
        // before scaling.
        var xStart = ScaleXDimension(174f + EdgeGap);
        var xEnd = ScaleXDimension(ObjectiveToggleWidth + EdgeGap);

        FixedX(xStart);
        Y(-102f - EdgeGap);
        ScaleBy(UIKit.ScaleType.XByWidthYByHeight);
        FixedWidth(ScaleXDimension(UIKit.NativeWidth) - xStart - xEnd);
        Height(894f - EdgeGap - EdgeGap);
        ScaleBy(UIKit.ScaleType.ScreenHeight);

        Add(out objectWindowPool).SetCreateMethod(CreateObjectWindow).Finish();

        OpenStyle(StyleSheet.Window)
            .Add(out objectivesWindow).Z(-20).Finish()
            .Add(out staffWindow).Z(-40).Finish()
            .Add(out ledgerWindow).Finish()
            .Add(out cashflowWindow).Z(-60).Finish()
            .CloseStyle();

        // Inactivate so they are not processed on Start
        staffWindow.gameObject.SetActive(false);
        ledgerWindow.gameObject.SetActive(false);
        cashflowWindow.gameObject.SetActive(false);
        // scaledGap is the spacing between windows during placement, computed once from Gap in the
        // vertical scale.
        scaledGap = ScaleYDimension(Gap);
        objectivesWindow.gameObject.SetActive(false);
    }

    internal ObjectWindow GetObjectWindowAssociatedWithObject(ObjectData o)
    {
        foreach(var window in activeObjectWindows)
        {
            if(window.currentObject == o)
            {
                return window;
            }
        }
        return null;
    }

    public override void Style()
    {
    }

    private ObjectWindow CreateObjectWindow()
    {
        ObjectWindow newObjectWindow;

        OpenStyle(StyleSheet.GameUI).OpenStyle(StyleSheet.Window)
            .Add(out newObjectWindow).Finish()
            .CloseStyle().CloseStyle();

        return newObjectWindow;
    }

    HashSet<IWindow> activeWindows = new HashSet<IWindow>();
    HashSet<IWindow> pinnedWindows = new HashSet<IWindow>();

    HashSet<IWindow> tempTidyWindows = new HashSet<IWindow>();

    Dictionary<IWindow, Vector3> oldPositions = new Dictionary<IWindow, Vector3>();

    int updateTimer;

    private float scaledGap;
    
    public void UpdateValues()
    {            
        // The windows update once every 10 calls: after a reset to 10, nine calls only count down
        // and the tenth reaches 0. The loop iterates a copy, so changes to activeWindows made
        // during an update do not break the enumeration.
        updateTimer--;
        if (updateTimer <= 0)
        {
            foreach (var window in new List<IWindow>(activeWindows))
            {
                window.UpdateValues();
            }
            updateTimer = 10;
        }
    }

    public ObjectWindow OpenWindow(ObjectData o)
    {
        // Only open Object Windows for objects
        // on top of the floor
        if (o.floor != null || o.wall != null)
        {
            return null;
        }

        foreach (var window in activeWindows)
        {
            var objectWindow = window as ObjectWindow;
            if (objectWindow != null && objectWindow.currentObject == o)
            {
                // When the setting is absent it defaults to "closeWindow", so selecting an already
                // open object again closes its window. Any other value brings the window to the
                // front. Both cases return null.
                if (GlobalSave.instance.GetGenericSetting("secondTimeSelected", "closeWindow") == "closeWindow")
                {
                    objectWindow.Dismiss();
                    SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("click_dismiss_button"));
                }
                else
                {
                    BringToFront(objectWindow);
                    SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("select_object_already_open"));
                }
                return null;
            }

        }

        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("select_object"));
        var newObjectWindow = objectWindowPool.GetInstance<ObjectWindow>();
        activeObjectWindows.Add(newObjectWindow);
        newObjectWindow.SetObject(o);
        OpenWindow(newObjectWindow);
        return newObjectWindow;
    }

    public void OpenWindow(IWindow window)
    {
        if (!activeWindows.Contains(window))
        {
            // Opening is asynchronous: the coroutine runs on the Backbone instance and places the
            // window a few frames later. A window that is already active is closed or raised
            // instead, following the same setting.
            SingletonPrefab<Backbone>.instance.StartCoroutine(PositionTopRight(window));
            return;
        }

        if (GlobalSave.instance.GetGenericSetting("secondTimeSelected", "closeWindow") == "closeWindow")
        {
            DismissSingleWindow(window);
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("click_dismiss_button"));
        }
        else
        {
            BringToFront(window);
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("select_object_already_open"));
        }
    }

    System.Collections.IEnumerator PositionTopRight(IWindow window, bool newWindow = true)
    {
        if (newWindow)
        {
            SetWindowActive(window);
            window.rectTransform.SetParent(this.rectTransform);
            // Off screen before moved
            window.rectTransform.anchoredPosition = OUT_OF_BOUNDS;
            // Three frames pass with the window active but off screen before its rect size is read
            // for placement.
            yield return null;
            yield return null;
            yield return null;
        }
            
        Vector2 position;
        
        if (window.immobile)
        {
            position = new Vector2(rectTransform.rect.width, 0f);
        }
        else
        {
            position = FindTopRightPositionWithNoOverlaps(window);
        }

        // Not supposed to be opened
        if (position == OUT_OF_BOUNDS)
        {
            DismissSingleWindow(window);
            yield break;
        }

        // The window may have been dismissed during the frames waited above; it is then left where
        // it is.
        if (!activeWindows.Contains(window))
        {
            yield break;
        }

        float z = 0f;
        if (rectTransform.childCount > 1)
        {
            // The z is set one DepthIncrement (-20) beyond the z of the sibling just before this
            // window.
            z = ((RectTransform)rectTransform.GetChild(window.rectTransform.GetSiblingIndex() - 1)).anchoredPosition3D.z + DepthIncrement;
        }

        var oldPosition = window.rectTransform.anchoredPosition3D;
        window.rectTransform.anchoredPosition3D = new Vector3(position.x, position.y, z);

        // With newWindow false there is no yield before this point. StartCoroutine called from
        // TidyWindows therefore runs this whole method at once, and oldPositions is filled before
        // TidyWindows starts its tweens.
        if (!newWindow)
        {
            oldPositions[window] = oldPosition;
        }

        if (window.immobile)
        {
            // An immobile window takes the top-right corner outright, so the other windows are
            // placed again around it. TidyWindows skips immobile windows, so this does not
            // recurse.
            TidyWindows();
        }
    }

    /// <summary>
    /// A window's anchored position is treated as its top-right corner, with x running from 0 to
    /// the container width and y from 0 down to minus its height. Each overlap with a pinned window
    /// moves the candidate just below that window and records a new column start, which is the
    /// overlapped window's left edge minus the gap. When the candidate passes the bottom, the
    /// search restarts at the top of that column. OUT_OF_BOUNDS is returned when no column is left.
    /// </summary>
    public Vector2 FindTopRightPositionWithNoOverlaps(IWindow windowToPosition)
    {
        var minimumHeight = -rectTransform.rect.height;
        var minimumX = 0f;
        var maximumWidth = rectTransform.rect.width;
        var elementWidth = 0f;

        // Loop States
        var currentX = maximumWidth;
        var currentY = minimumX;
        var maxMinimumX = 0f;

        var windowWidth = windowToPosition.rectTransform.rect.width;
        var windowHeight = windowToPosition.rectTransform.rect.height;

        var loopState = true;
        while (loopState)
        {
            var widgetRect = new Rect(currentX - windowWidth, currentY - windowHeight, windowWidth, windowHeight);

            loopState = false;
            foreach (var element in pinnedWindows)
            {
                if (element == windowToPosition)
                    continue;

                var elementRect = element.rectTransform.GetRectFromParent();
                if (elementRect.Overlaps(widgetRect))
                {
                    loopState = true;
                    // Example: a container 1000 by 800, a window 300 by 200, gap 20, and one
                    // pinned window at x 700..1000, y -250..0. The try at (1000, 0) overlaps it,
                    // so the column start becomes 680 and y becomes -270. Since -470 is above -800
                    // and the next pass finds no overlap, the result is (1000, -270).
                    maxMinimumX = Mathf.Max(maxMinimumX, elementRect.xMin - scaledGap);
                    if (maxMinimumX - windowWidth < elementWidth)
                    {
                        // A column that cannot fit the window's width right of x 0 is discarded.
                        maxMinimumX = 0;
                    }
                    currentY = elementRect.yMin - scaledGap;
                    if (currentY - windowHeight < minimumHeight)
                    {
                        currentY = minimumX;
                        if (maxMinimumX == 0)
                        {
                            return OUT_OF_BOUNDS; // You're off screen my friend
                        }

                        currentX = maxMinimumX;
                        maxMinimumX = 0;
                        break;
                    }
                    // Each break restarts the check against all pinned windows with the new
                    // candidate rectangle.
                    break;
                } // end if overlapping
            } // end for
        } // end while

        return new Vector2(currentX, currentY);
    }

    internal void FadeOutWindows()
    {
        foreach (var window in activeWindows)
        {
            // The objectives window stays visible while the others fade.
            if (!Equals(window, objectivesWindow))
            {
                UITransitions.FadeOut(window.gameObject);
            }
        }
    }

    internal void FadeInWindows()
    {
        foreach (var window in activeWindows)
        {
            if (!Equals(window, objectivesWindow))
            {
                UITransitions.FadeIn(window.gameObject);
            }
        }
    }

    public void DismissSingleWindow(IWindow window)
    {
        window.gameObject.SetActive(false);
        window.PostDismiss();
        activeWindows.Remove(window);
        pinnedWindows.Remove(window);
        TidyWindows();
    }

    public void SetWindowActive(IWindow window)
    {
        // A newly opened window is also pinned, so it joins the overlap checks and tidying.
        // Already active windows are left unchanged.
        if (!activeWindows.Contains(window))
        {
            window.gameObject.SetActive(true);
            window.OnOpen();
            activeWindows.Add(window);
            pinnedWindows.Add(window);
        }
    }

    internal void BringToFront(IWindow window)
    {
        if (window.rectTransform.GetSiblingIndex() != rectTransform.childCount - 1)
        {
            window.rectTransform.SetAsLastSibling();
            // Moving the window to the last sibling and then renumbering z for each child in order
            // gives 0, -20, -40 and so on. With three children, the raised window ends at -40.
            float z = 0f;
            foreach (RectTransform element in rectTransform)
            {
                var position = element.anchoredPosition3D;
                position.z = z;
                element.anchoredPosition3D = position;
                z += DepthIncrement;
            }
        }
    }

    internal void CloseAllWindows()
    {
        // New sets are built rather than removing entries during enumeration. Windows that are not
        // dismissable stay open and keep their pinned state, and no tidy follows.
        var newActiveWindows = new HashSet<IWindow>();
        var newPinnedWindows = new HashSet<IWindow>();

        foreach (var window in activeWindows)
        {
            if(window.dismissable)
            {
                window.gameObject.SetActive(false);
                window.PostDismiss();
            }
            else
            {
                newActiveWindows.Add(window);
                if (pinnedWindows.Contains(window))
                {
                    newPinnedWindows.Add(window);
                }
            }
        }
        activeWindows = newActiveWindows;
        pinnedWindows = newPinnedWindows;
    }

    public void Clamp(IWindow window)
    {
        // Keeps the window inside the container under the top-right-corner convention. With a
        // container 1000 wide and a window 300 wide, an x of 1200 becomes 1000 and an x of 200
        // becomes 300. The y value is held between 0 and the window height above the bottom edge.
        var newPos = window.rectTransform.anchoredPosition;

        // Check X
        if (newPos.x > rectTransform.rect.width)
        {
            newPos.x = rectTransform.rect.width;
        }
        else if ((newPos.x - window.rectTransform.rect.width) < 0)
        {
            newPos.x = window.rectTransform.rect.width;
        }

        // Check Y
        if ((newPos.y - window.rectTransform.rect.height) < -rectTransform.rect.height)
        {
            newPos.y = -rectTransform.rect.height + window.rectTransform.rect.height;
        }
        else if (newPos.y > 0)
        {
            newPos.y = 0;
        }

        window.rectTransform.anchoredPosition = newPos;
    }

    public void UnpinWindow(IWindow window)
    {
        // Unpinned windows are ignored by placement and tidying. TidyWindows runs only if the
        // window was actually pinned.
        if(pinnedWindows.Remove(window))
            TidyWindows();
    }

    public void TidyAllWindows()
    {
        foreach (var window in activeWindows)
        {
            pinnedWindows.Add(window);
        }

        TidyWindows();
    }

    bool currentlyTidying;

    void TidyWindows()
    {
        // The flag blocks nested tidies, such as a DismissSingleWindow reached from a
        // PositionTopRight that this loop started.
        if (currentlyTidying)
            return;

        oldPositions.Clear();

        try
        {
            tempTidyWindows.Clear();
            // The loop iterates a copy of pinnedWindows, because placements started here can
            // dismiss windows and remove them from that set.
            tempTidyWindows.UnionWithNoAlloc(pinnedWindows);

            currentlyTidying = true;

            foreach (IWindow element in tempTidyWindows)
            {
                if (element.immobile)
                    continue;

                StartCoroutine(PositionTopRight(element, false));
            }

            currentlyTidying = false;
        }
        catch (System.InvalidOperationException)
        {
            Debug.LogWarning("WindowManager: Hashset modified while iterated over, but caught safely and cancelled");
            return;
        }


        foreach (var window in oldPositions.Keys)
        {
            // Each moved window is tweened over 0.2 seconds from its recorded old position to the
            // position just set.
            Go.from(window.rectTransform, 0.2f, new GoTweenConfig().vector3Prop("anchoredPosition3D", oldPositions[window]).setEaseType(GoEaseType.QuadInOut));
        }
    }
}
