/// <summary>
/// Button for a research tree node.
/// </summary>
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ObjectInfoButton :  BasicButton
{
	/// <summary>
	/// These are normalised anchor fractions (0 to 1 of the button's rect). The info icon, title
	/// and cost share the StartTextY to EndTextY band at the top, and the grid's left edge of 0.28
	/// overlaps the model's right edge of 0.3.
	/// </summary>
	private const float StartI = 0.02f;
	private const float EndI = 0.08f;

	private const float StartTitleX = 0.1f;
	private const float MidTextX = 0.74f;
	private const float EndTextAndGridX = 0.98f;

	private const float StartTextY = 0.82f;
	private const float EndTextY = 0.96f;

	private const float StartModelX = 0.01f;
	private const float EndModelX = 0.3f;

	private const float StartGridX = 0.28f;
	private const float StartGridY = 0.04f;
	private const float EndGridY = 0.81f;

	private const float StartModelY = 0.15f;
	private const float EndModelY = 0.7f;

	private const float StartProgressX = 0f;
	private const float EndProgressX = 1f;

	private const float StartProgressY = 0f;
	private const float EndProgressY = 0.02f;

	ModelWrapper model;
	HoverTextWrapper title;
	TextWrapper cost;
	FlatImageButton info;
	StickerGrid grid;
	HoverTextWrapper count;

    private static Color defaultHighlightColor = Utility.ColorFromHex(0xFFB300FF);
	private static Color normalColor = Utility.ColorFromHex(1134880786);
	private static Color selectedColor = Utility.ColorFromHex(1134880802);

    public ObjectSpec spec;

    /// <summary>
    /// showCount controls whether the hover handlers toggle the count. populated records whether
    /// Populate has run for the current spec, so ShowIfOnScreen can fill the button in lazily.
    /// </summary>
    private bool showCount = false, populated = false;

	private bool currentlyBeingResearched = false, mInteractable, buildMenu;

	public override void CreateUI()
    {
        base.CreateUI();

		Add(out model).Anchor(new Vector2(StartModelX, StartModelY), new Vector2(EndModelX, EndModelY)).Finish();

		OpenStyle(StyleSheet.InfoButton);
		Add(out info).Image("info", 0.6f).OnHoverOver(ShowDesc).OnHoverOut(HideDesc).Anchor(new Vector2(StartI, StartTextY), new Vector2(EndI, EndTextY)).Finish();
		CloseStyle();

		Add(out title).TruncateWithHover().Alignment(TextAlignmentOptions.MidlineLeft).Anchor(new Vector2(StartTitleX, StartTextY), new Vector2(MidTextX, EndTextY)).Finish();
		Add(out cost).Alignment(TextAlignmentOptions.MidlineRight).Anchor(new Vector2(MidTextX, StartTextY), new Vector2(EndTextAndGridX, EndTextY)).Finish();
		Add(out grid).SetCellCapAndSpacingFactor(50, 0).Anchor(new Vector2(StartGridX, StartGridY), new Vector2(EndTextAndGridX, EndGridY)).Finish();

		OpenStyle(StyleSheet.AnimalCount);
		Add(out count).Alignment(TextAlignmentOptions.Midline).Anchor(0.07f, 0.23f, 0f, 0.2f).Finish();
		CloseStyle();

		SetBorderOnlyOnHover();

		OnHoverOver(DoOnHover);
		OnHoverOut(DoOnHoverOut);
	}

	public override void Style()
	{
		base.Style();
    }

    /// <summary>
    /// A button given populateInstantly false stays inactive and unpopulated until this finds it on
    /// screen. Populate then runs once. Buttons that go off screen are deactivated but keep their
    /// content.
    /// </summary>
    public void ShowIfOnScreen()
	{
		if (IsOnScreen())
		{
			if (!populated)
			{
				Populate();
			}

			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	private bool IsOnScreen()
	{
		// Only the vertical position is tested, using the -0.06 and 0.03 arguments as passed.
		return SingletonPrefab<Backbone>.instance.uiCamera.IsOnScreenVerticalOnly(rectTransform.position, -0.06f, 0.03f);
	}

	/// <summary>
	/// Stores the flags and the spec and returns this for chaining. With populateInstantly false,
	/// it deactivates the button and clears populated so the next ShowIfOnScreen fills it with the
	/// new spec.
	/// </summary>
	public ObjectInfoButton Spec(ObjectSpec spec, bool currentlyBeingResearched, bool interactable, bool buildMenu, bool populateInstantly = true)
	{
		this.currentlyBeingResearched = currentlyBeingResearched;
		mInteractable = interactable;
		this.buildMenu = buildMenu;

		this.spec = spec;

		if(populateInstantly)
        {
			Populate();
        }
        else
        {
			gameObject.SetActive(false);

			populated = false;
		}

		return this;
	}

	private void Populate()
    {
		populated = true;

		model.Model(spec);
		title.Text(SS.Get(spec.GetModifiedId()));

		Interactable(mInteractable);

		// The node currently being researched gets selectedColor as its disabled colour, and every
		// other node gets normalColor.
		if(currentlyBeingResearched)
        {
			SetDisabled(selectedColor);
		}
		else
        {
			SetDisabled(normalColor);
		}

		grid.Spec(spec);
		SetHighlightColor(defaultHighlightColor);

		// The info icon is shown only when a localised "<id>.desc" string exists, since ShowDesc
		// displays that string.
		if (SS.Exists(spec.GetModifiedId() + ".desc"))
		{
			info.gameObject.SetActive(true);
		}
		else
		{
			info.gameObject.SetActive(false);
		}

		// The count starts hidden. showCount is first set from buildMenu and is then overwritten
		// by UpdateCount once the world count is known.
		count.gameObject.SetActive(false);
		showCount = buildMenu;
		if (buildMenu)
		{
			// For non-paint specs, costData supplies the cost, and a cost of zero or below shows
			// the freeCost string. For paint specs, the text is defaultPaint only for the model's
			// default theme and empty otherwise.
			if (spec.paint == null)
			{
					int currentCost = ModelThread.model.costData.GetCost(spec);

				if (currentCost > 0)
				{
					cost.Text(Utility.GetMoneyString(currentCost));
				}
				else
				{
					cost.Text(SS.Get("freeCost"));
				}
			}
			else
			{
				if (ModelThread.model.defaultTheme == spec.paint.theme)
				{
					cost.Text(SS.Get("defaultPaint"));
				}
				else
				{
					cost.Text(string.Empty);
				}
			}

			// The tooltip text is a lambda, so the count is read when the tooltip is shown, not
			// when Populate runs.
			count.SetTooltip(() => SS.Get("animalCountTooltip", ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()]));

			UpdateCount();
		}
		else
        {
			// Outside the build menu, the cost text is the unlockable's cost followed by the point
			// sprite for its type.
			cost.Text(spec.unlockable.GetCost(ModelThread.model) + Utility.PointSprite(spec.unlockable.type));
		}
	}

	public ObjectInfoButton SetMaskable()
	{
		model.SetMaskable();
		grid.SetMaskable();

		return this;
	}

	private void DoOnHover()
    {
		model.WriggleIfAppropriate();

		// When alwaysShowCountSetting is 0, the count is visible only while hovered. With any
		// other value these handlers leave the count as UpdateCount set it.
		if(showCount && GlobalSave.instance.alwaysShowCountSetting == 0)
        {
			count.gameObject.SetActive(true);
        }
    }

	private void DoOnHoverOut()
    {
		model.StopWrigglingIfAppropriate();

		if (showCount && GlobalSave.instance.alwaysShowCountSetting == 0)
		{
			count.gameObject.SetActive(false);
		}
	}

	private void ShowDesc()
	{
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get(spec.GetModifiedId() + ".desc"), this);
	}

	private void HideDesc()
	{
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
	}

	internal void ShowPrice(bool v)
	{
		cost.gameObject.SetActive(v);
	}

	internal void UpdateCount()
	{
		// The count is read inside ModelThread.Do and applied in a nested RenderThread.Do, so only
		// the inner lambda touches the UI. A null spec or model skips the update. A count of 0
		// hides the count and clears showCount, so hovering will not reveal it.
		ModelThread.Do(() =>
		{
			if(spec != null && ModelThread.model != null)
            {
				int totalCount = ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()];
				RenderThread.Do(() =>
				{
					if (totalCount == 0)
					{
						showCount = false;
						count.gameObject.SetActive(false);
					}
					else
					{
						showCount = true;
						count.Text(SS.Get("animalCount", totalCount));
						count.gameObject.SetActive(GlobalSave.instance.alwaysShowCountSetting == 1);
					}
				});
			}
		});
    }
}
