/*
 * A pooled world-space bubble that shows an icon, a text, a model or an icon with text for one
 * object, and faces the camera each frame. Owners set its behaviour through chained setters that
 * store delegates, and ResetCallbacks clears them before the instance is reused. UpdateValues
 * calls those delegates inside ModelThread.Do and keeps the results in locals. It then applies
 * them inside a nested RenderThread.Do, where the layout is chosen. The pointer handlers send
 * tooltip and click requests through the optional substitute object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class InfoBubble : Panel, IBubble, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	private ImageWrapper icon;

	private TextWrapper text;

	public ModelWrapper model;

	public ObjectData cachedObject;

	/// <summary>
	/// When set, maps the bubble's object to the object whose data is actually shown, hovered or
	/// clicked; a null or dead result stops an update or a click.
	/// </summary>
	private Func<ObjectData, ObjectData> GetSubstituteObject;

	private Func<ObjectData, string> GetIcon;
	private Func<ObjectData, float[]> GetIconAnchor;
	private Func<ObjectData, string> GetModel;
	private Func<ObjectData, int> GetBarValue;
	private Func<ObjectData, Color> GetIconColor;

	private Func<ObjectData, string> GetText;
	private Func<ObjectData, string> GetTooltip;
	private Func<bool> GetShowBackground;

	private Action<ObjectData> OnClick;

	public override void CreateUI()
	{
		base.CreateUI();
		// Pooled reuse overwrites this scale in InfoBubbleManager.GetInfoBubble, which multiplies
		// in a per-bubble scale.
		this.rectTransform.localScale = Vector3.one * WorldUI.ScaleFactor;
		this.Pivot(UIAnchor.Center).FixedWidth(Parameters.values.bubbleSize).FixedHeight(Parameters.values.bubbleSize);
		this.Add(out this.model).Anchor(Vector2.one * 0.05f, Vector2.one * 0.95f).Finish();
		this.Add(out this.icon).PreserveAspectRatio().Anchor(new Vector2(0f, 0.5f), Vector2.one).Finish();
		this.OpenStyle(StyleSheet.BestFit);
		this.OpenStyle(StyleSheet.NoWrap);
		this.Add(out this.text).Alignment(TMPro.TextAlignmentOptions.Top).Anchor(new Vector2(0f, 0f), Vector2.one).Finish();
		this.CloseStyle();
		this.CloseStyle();
		// Starts hidden: the background image, icon and model are enabled only once UpdateValues
		// picks a layout.
		this.image.enabled = false;
		this.icon.gameObject.SetActive(false);
		this.model.gameObject.SetActive(false);
	}

	public override void Style()
	{
		base.Style();
		this.Image("bubble");
	}

	public InfoBubble SetGetSubstituteObject(Func<ObjectData, ObjectData> GetSubstituteObject)
	{
		this.GetSubstituteObject = GetSubstituteObject;
		return this;
	}
		
	public InfoBubble SetGetIcon(Func<ObjectData, string> GetIcon)
	{
		this.GetIcon = GetIcon;
		return this;
	}
	public InfoBubble SetGetIconAnchor(Func<ObjectData, float[]> GetIconAnchor)
	{
		this.GetIconAnchor = GetIconAnchor;
		return this;
	}
	public InfoBubble SetGetIconColor(Func<ObjectData, Color> GetIconColor)
	{
		this.GetIconColor = GetIconColor;
		return this;
	}
	public InfoBubble SetGetModel(Func<ObjectData, string> GetModel)
	{
		this.GetModel = GetModel;
		return this;
	}
	public InfoBubble SetGetBarValue(Func<ObjectData, int> GetBarValue)
	{
		this.GetBarValue = GetBarValue;
		return this;
	}


	public InfoBubble SetGetText(Func<ObjectData, string> GetText)
	{
		this.GetText = GetText;
		return this;
	}

	public InfoBubble SetGetTooltip(Func<ObjectData, string> GetTooltip)
	{
		this.GetTooltip = GetTooltip;
		return this;
	}
		
	public InfoBubble SetOnClick(Action<ObjectData> OnClick)
	{
		this.OnClick = OnClick;
		return this;
	}

	public InfoBubble SetGetShowBackground(Func<bool> GetShowBackground)
	{
		this.GetShowBackground = GetShowBackground;
		return this;
	}

	/// <summary>
	/// Pooled bubbles keep the previous owner's delegates until this runs, so it must come before
	/// the new owner's setters.
	/// </summary>
	internal void ResetCallbacks()
	{
		this.GetSubstituteObject = null;
		this.GetText = null;
		this.GetIcon = null;
		this.GetIconAnchor = null;
		this.GetModel = null;
		this.GetBarValue = null;
		this.GetIconColor = null;
		this.GetTooltip = null;
		this.OnClick = null;
		this.GetShowBackground = null;
	}
		
	private void Update()
	{
		// Copies the camera's rotation each frame so the bubble stays parallel to the view plane.
		this.transform.eulerAngles = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
	}

	/// <summary>
	/// The parameter hides the field of the same name, so substituting here never changes
	/// this.cachedObject.
	/// </summary>
	public void UpdateValues(ObjectData cachedObject)
	{
		ModelThread.Do(delegate () {
			if (cachedObject == null || !cachedObject.isAlive) return;
			if (this.GetSubstituteObject != null) {
				cachedObject = this.GetSubstituteObject(cachedObject);
				if (cachedObject == null || !cachedObject.isAlive) {
					return;
				}
			}
			// All delegate results are captured into locals here, so the render step below only
			// reads plain values.
			string iconName = string.Empty;
			if (this.GetIcon != null) {
				iconName = this.GetIcon(cachedObject);
			}
			float[] iconAnchor = null;
			if (this.GetIconAnchor != null) {
				iconAnchor = this.GetIconAnchor(cachedObject);
			}
			Color iconColor = Color.white;
			if (this.GetIconColor != null) {
				iconColor = this.GetIconColor(cachedObject);
			}
			string textString = string.Empty;
			if (this.GetText != null) {
				textString = this.GetText(cachedObject);
			}
			bool showBackground = true;
			if (this.GetShowBackground != null) {
				showBackground = this.GetShowBackground();
			}
			string modelName = null;
			if (this.GetModel != null) {
				modelName = this.GetModel(cachedObject);
			}

			// Layout priority: a model wins, then icon plus text, then icon alone, then text
			// alone. If the icon name and text are both empty, only the text is refreshed (to
			// empty), and the icon and model keep whatever state they had before.
			RenderThread.Do(() => {
				try {
					this.text.gameObject.SetActive(true);

					this.text.Text(textString);
					if (modelName != null) {
						this.model.Model(modelName);
						// Inside the model layout, the icon is an optional overlay, and iconAnchor
						// must hold at least four values. A shorter array throws, and the
						// exception is logged by the catch below. The icon colour is not applied
						// here.
						if (iconName != string.Empty) {
							this.icon.gameObject.SetActive(true);
							this.icon.BackgroundImage(iconName);
							if (iconAnchor != null) {
								this.icon.Anchor(iconAnchor[0], iconAnchor[1], iconAnchor[2], iconAnchor[3]);
							}
						}
						else {
							this.icon.gameObject.SetActive(false);
						}
						this.text.gameObject.SetActive(false);
						this.model.gameObject.SetActive(true);
					} else if (iconName != string.Empty && textString != string.Empty) {
						this.icon.gameObject.SetActive(true);
						// Icon-with-text layout: the icon fills the band from 0.5 to 0.82 in
						// height and the text fills 0.1 to 0.5 below it, both inset to 0.1–0.15 at
						// the sides.
						this.icon.Anchor(new Vector2(0.15f, 0.5f), new Vector2(0.85f, 0.82f));
						this.icon.BackgroundImage(iconName);
						this.icon.Color(iconColor);
						this.text.Anchor(new Vector2(0.1f, 0.1f), new Vector2(0.9f, 0.5f));
						this.text.Alignment(TMPro.TextAlignmentOptions.Top);
						this.model.gameObject.SetActive(false);
					}
					else if (iconName != string.Empty) {
						this.icon.gameObject.SetActive(true);
						this.icon.Anchor(new Vector2(0.15f, 0.15f), new Vector2(0.85f, 0.82f));
						this.icon.BackgroundImage(iconName);
						this.icon.Color(iconColor);
						this.model.gameObject.SetActive(false);
					}
					else if (textString != string.Empty) {
						this.icon.gameObject.SetActive(false);
						// With text only, the text fills the inset area from 0.1 to 0.9 and is
						// centred vertically rather than top-aligned.
						this.text.Anchor(new Vector2(0.1f, 0.1f), new Vector2(0.9f, 0.9f));
						this.text.Alignment(TMPro.TextAlignmentOptions.Midline);
						this.model.gameObject.SetActive(false);
					}

					// This runs after the layout branches, so the background flag applies to every
					// layout; it is true when no callback is set.
					this.image.enabled = showBackground;
				}
				catch(Exception e) {
					UnityEngine.Debug.LogException(new Exception("InfoBubble.UpdateValues()->RenderThread bit. Probably NullReferenceException. Can't see what causes it.",e));
				}
			});
		});

	}

	internal void ShowHide(bool value)
	{
		// Fades alpha over 0.3 s. Showing activates the object first so the fade-in is visible,
		// while hiding deactivates it only in the completion handler.
		var t = Go.to(this.canvasGroup, 0.3f, new GoTweenConfig()
			.floatProp("alpha", value ? 1f : 0f)
			.setEaseType(GoEaseType.QuadInOut));
		t.interruptable = true;

		if (value) {
			gameObject.SetActive(true);
		}
		else {
			t.setOnCompleteHandler((c) => {
				gameObject.SetActive(false);
			});
		}
	}

	private float GetHeightFromCameraAngle()
	{
		return 2.5f;
	}

	public ObjectData GetObjectData()
	{
		return this.cachedObject;
	}

	public UIObject GetUIObject()
	{
		return this;
	}

	public int GetHeightPriority()
	{
		return 0;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (GetTooltip != null && this.cachedObject != null && this.cachedObject.isAlive) {
			// The tooltip is told about this bubble at once, while its text arrives later through
			// SetTooltipLater once the model step has run.
			SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);

			ObjectData closureObject = this.cachedObject;
			if (this.GetSubstituteObject != null) {
				// Here the substitute is resolved immediately on the calling path, before anything
				// is queued; a click resolves it inside ModelThread.Do instead.
				closureObject = this.GetSubstituteObject(closureObject);
			}
			ModelThread.Do(() => {
				string text = this.GetTooltip(closureObject);
				RenderThread.Do(() => {
					SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(text, this);
				});
			});
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// With a substitute, the click is delayed by a ModelThread/RenderThread round trip and
		// dropped if the substitute is null or dead. Without one, OnClick runs at once with the
		// cached object.
		if (OnClick != null && this.cachedObject != null && this.cachedObject.isAlive) {
			if (this.GetSubstituteObject != null) {
				ObjectData closureObject = this.cachedObject;
				ModelThread.Do(() => {
					closureObject = this.GetSubstituteObject(closureObject);
					if (closureObject == null || !closureObject.isAlive) {
						return;
					}
					RenderThread.Do(() => {
						OnClick(closureObject);
					});
				});
			}
			else {
				OnClick(this.cachedObject);
			}
		}
	}

	public void SetInteractable(bool value)
	{
		// Turning off raycast blocking stops the pointer enter, exit and click handlers from
		// receiving events.
		canvasGroup.blocksRaycasts = value;
	}
}
