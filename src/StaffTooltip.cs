using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tooltip about a staff member, by the mouse: name (marked when it is the staff member chosen
/// in the zone panel), what they are doing and their skills. SetStaff reads the staff member on
/// the model thread and shows the tooltip; HideTooltip hides it when given the staff member it
/// shows, or null.
/// </summary>
public class StaffTooltip : LayoutPanel {
    static readonly Vector2 MouseOffset = new Vector2(20f, -20f);

    TextWrapper title;
    TextWrapper details;
    object reference;
    // Counts the SetStaff and HideTooltip calls, so a slow model read can't show a stale tooltip.
    int request;

    public override void CreateUI() {
        OpenStyle(StyleSheet.InfoBubble);
        base.CreateUI();
        Vertical().DisableChildForceExpandHeight().Padding(10f, 10f, 8f, 8f);
        Anchor(UIAnchor.BottomLeft, false);
        Pivot(UIAnchor.TopLeft);
        Width(280f);
        Z(-300f);
        OpenStyle(StyleSheet.StaffTitle);
        Add(out title).Alignment(TextAlignmentOptions.Left).Finish();
        CloseStyle();
        OpenStyle(StyleSheet.StaffDesc);
        Add(out details).Alignment(TextAlignmentOptions.TopLeft).Finish();
        CloseStyle();
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        CloseStyle();
        canvasGroup.blocksRaycasts = false;
    }

    public override void Style() {
        OpenStyle(StyleSheet.InfoBubble);
        base.Style();
        CloseStyle();
    }

    /// <summary>
    /// Shows the staff member; current marks the one chosen in the zone panel. With now the
    /// tooltip shows at once, otherwise it fades in.
    /// </summary>
    public void SetStaff(ObjectData staff, bool current, bool now) {
        if (staff == null) {
            HideTooltip(null);
            return;
        }
        int thisRequest = ++request;
        reference = staff;
        ModelThread.Do(() => {
            if (staff.staff == null) {
                return;
            }
            string name = current ? "<b>{0}</b> ({1})".Insert(staff.name, SS.Get("currentlySelected")) : staff.name;
            var text = new StringBuilder();
            text.Append(staff.staff.GetCurrentlyString());
            foreach (string skill in StaffDesign.SkillsInOrder) {
                int value;
                if (staff.staff.skills.TryGetValue(skill, out value) && staff.staff.priorities.ContainsKey(skill)) {
                    text.Append("\n").Append(SS.Get(skill)).Append(": ").Append(value);
                }
            }
            string body = text.ToString();
            RenderThread.Do(() => {
                if (thisRequest != request || this == null) {
                    return;
                }
                title.Text(name);
                details.Text(body);
                FollowMouse();
                if (now) {
                    gameObject.SetActive(true);
                    canvasGroup.alpha = 1f;
                }
                else {
                    UITransitions.FadeIn(gameObject, 0.15f);
                }
            });
        });
    }

    // Hides the tooltip if it is about the given object; null hides it whatever it shows.
    public void HideTooltip(object reference) {
        if (reference != null && reference != this.reference) {
            return;
        }
        request++;
        this.reference = null;
        gameObject.SetActive(false);
    }

    void Update() {
        FollowMouse();
    }

    void FollowMouse() {
        Vector2 mouse = Input.mousePosition;
        rectTransform.anchoredPosition = mouse + new Vector2(ScaleXDimension(MouseOffset.x), ScaleYDimension(MouseOffset.y));
    }
}
