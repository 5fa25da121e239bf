/*
 * Turns the shared dropdown into a context menu that opens at the mouse pointer and closes on the
 * next click. SetOptions shows the menu and sets a flag so that the click which opened it is not
 * taken as a dismissal; Update then closes the menu on the next mouse release. The menu is placed
 * one coroutine step later, at the pointer position, and raised when it would run off the bottom
 * of the screen.
 */
using System.Collections.Generic;

public class DropdownAtHand : DropdownWrapper
{
    #region state

    /// <summary>
    /// Set by SetOptions and cleared at the end of every Update, so it protects only the frame in
    /// which the menu opened.
    /// </summary>
    private bool openedThisTurn;

    #endregion

    #region units

    /// <summary>
    /// The two style sheets stay open while the base UI is built and the dropdown is configured,
    /// then close in reverse order. With a TopLeft pivot the list hangs down and to the right of
    /// its anchored position.
    /// </summary>
    public override void CreateUI()
    {
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.MainMenuTabs);
        base.CreateUI();
        SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
            .SetItemStyle(StyleSheet.OptionsDropdown)
            .SetItemHeight(35)
            .HideTopBit()
            .Width(200f)
            .Anchor(UIAnchor.BottomLeft)
            .Pivot(UIAnchor.TopLeft);
        CloseStyle();
        CloseStyle();
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.MainMenuTabs);
        base.Style();
        CloseStyle();
        CloseStyle();
    }

    /// <summary>
    /// A right-button release always closes the menu. A left-button release closes it unless
    /// SetOptions ran this frame, so the release that opened the menu does not close it again.
    /// </summary>
    void Update()
    {
        if(UnityEngine.Input.GetMouseButtonUp(1) || (UnityEngine.Input.GetMouseButtonUp(0) && !openedThisTurn))
        {
            SetOpen(false);
            gameObject.SetActive(false);
        }

        openedThisTurn = false;
    }

    /// <summary>
    /// The selection is reset to empty values, and the box is parked far off-screen so it does not
    /// appear at an old position before the coroutine places it. In the callback, the height used
    /// is capped at 600. If the pointer is lower than that, the box is raised: for example, a
    /// height of 400 and a mouse y of 150 gives y = 500. The box is then moved right by a scaled
    /// 30.
    /// </summary>
    public void SetOptions(List<DropdownData> options)
    {
        gameObject.SetActive(true);
        SetCurrentDropdownData(new DropdownData(string.Empty, string.Empty));
        base.SetOptions(options);
        SetOpen(true);
        openedThisTurn = true;
        rectTransform.anchoredPosition = new UnityEngine.Vector2(-1000f, -1000f);

        StartCoroutine(Utility.DoInOneFrame(() =>
        {
            UnityEngine.Vector2 position = UnityEngine.Input.mousePosition;

            float heightOfBox = UnityEngine.Mathf.Min(600, GetHeightOfDropdown());

            if(position.y < heightOfBox)
            {
                position.y = heightOfBox + 100;
            }

            rectTransform.anchoredPosition = position + new UnityEngine.Vector2(UIKit.ScaleXDimension(30), 0);
        }));
    }

    #endregion
}
