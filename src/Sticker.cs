/*
 * A pooled sticker cell that shows either a flat image or a model, with an optional label across
 * its lower half and an optional hover tooltip. SetStickerData chooses between image and model and
 * moves the image and label anchors according to whether a label exists and how long it is. The
 * tooltip is hidden on pointer exit and whenever the sticker is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Sticker : UIObject, IPointerEnterHandler, IPointerExitHandler
{
    private ImageWrapper image;
    private ModelWrapper model;
    private TextWrapper text;

    /// <summary>
    /// Anchors are fractions of the sticker's rect; the label fills the lower half and starts at x
    /// 0.15, or at 0.05 for long labels.
    /// </summary>
    private const float StartTextX = 0.15f, EndText = 1, StartTextY = 0, EndTextY = 0.5f;
    private const float StartTextXFull = 0.05f;
    private const float StartImageX = 0.1f, EndImageX = 0.75f, StartImageY = 0.35f, EndImageY = 0.90f;
    private const float EndFullImageX = 0.9f, StartFullImageY = 0.1f;

    private string tooltip;
    private static Color Transparent = Utility.ColorFromHex(0xFFFFFF00);

    public override void CreateUI()
    {
        Add(out image)
            .Anchor(new Vector2(StartImageX, StartImageY), new Vector2(EndImageX, EndImageY))
        .Finish();
        Add(out model)
            .Anchor(new Vector2(0,0), new Vector2(1, 1))
        .Finish();
        Add(out text)
            .Alignment(TMPro.TextAlignmentOptions.Midline)
            .Anchor(new Vector2(StartTextX, StartTextY), new Vector2(EndText, EndTextY))
            .Z(-20)
        .Finish();
    }

    public override void Style()
    {
    }

    /// <summary>
    /// The image wins when both are set. A non-null image clears and hides the model; otherwise the
    /// model is shown and the image is cleared and tinted transparent. A label of five or more
    /// characters, ignoring formatting, starts further left: "1,234" gets x 0.05 while "12" keeps
    /// 0.15.
    /// </summary>
    internal void SetStickerData(StickerData s)
    {
        if (s.image != null)
        {
            image.Image(s.image);
            image.Color(s.color);
            model.Clear();
            model.gameObject.SetActive(false);
        }
        else
        {
            model.Model(s.model);
            model.gameObject.SetActive(true);
            image.Clear();
            image.Color(Transparent);
        }
        if (s.label != null)
        {
            text.Text(s.label);
            if (s.label.GetLengthWithoutFormatting() >= 5)
            {
                text.Anchor(StartTextXFull, EndText, StartTextY, EndTextY);
            }
            else
            {
                text.Anchor(StartTextX, EndText, StartTextY, EndTextY);
            }
            image.Anchor(new Vector2(StartImageX, StartImageY), new Vector2(EndImageX, EndImageY));
        }
        else
        {
            // No label - let the image spread.
            text.Text(string.Empty);
            image.Anchor(new Vector2(StartImageX, StartFullImageY), new Vector2(EndFullImageX, EndImageY));
        }

        tooltip = s.tooltip;
    }

    public Sticker SetMaskable(bool maskable)
    {
        model.SetMaskable(maskable);
        return this;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (tooltip != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(tooltip, this, false);
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("hover_stat_grid"));
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (tooltip != null && SingletonPrefab<Backbone>.instance != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
        }
    }

    /// <summary>
    /// Runs the exit path with no event, so a disabled sticker, such as one moved under the
    /// inactive pool parent, does not leave its tooltip showing; this is why OnPointerExit checks
    /// that Backbone still exists.
    /// </summary>
    protected override void OnDisable()
    {
        OnPointerExit(null);
    }
}
