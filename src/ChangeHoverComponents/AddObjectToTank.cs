/*
 * Shows, while the player hovers something over a tank, how placing the held object or spec would
 * change that tank's stats. CreateUI builds the panel and keeps handles to its stat columns and
 * text blocks. UpdateValues reads the hovered object's tank, system pool and point sums, works out
 * the values for whatever is in hand and hands them to the render thread, or hides the panel when
 * the hovered object has no tank.
 */
using TMPro;
using UnityEngine;

namespace ChangeHoverComponents
{
	public class AddObjectToTank : Layout, IChangeHoverComponent
	{
		public override void CreateUI()
		{
			// The instance id is the key this component passes to each RenderThread.Do call below.
			this.id = base.GetInstanceID().ToString();
			base.CreateUI();
			// Builds, top to bottom, a spacer, the changes title, a row of six stat columns
			// (ecology, science, prestige, size, mechanical, biological), the tags text, then the
			// likes and dislikes titles and texts; the out parameters fill the fields that
			// UpdateValues writes into.
			this.Vertical().Add<Spacer>(null).Height(18f, false).Finish().Add<MiniTitle>(null).Text(SS.Get("changes")).Margin(10, 10, 0, 0).Padding(30f, 30f, 0f, 0f).Finish().Add<Layout>(null).Horizontal().DisableChildForceExpandWidth().Padding(30f, 30f, 0f, 0f).ChildAlignment(TextAnchor.UpperCenter).Width(100f).OpenStyle(StyleSheet.ChangeHoverStatColumns).Add<StatColumn>(out this.ecology, null).Finish().Add<StatColumn>(out this.science, null).Finish().Add<StatColumn>(out this.prestige, null).Finish().Add<StatColumn>(out this.bioload, null).Finish().Add<StatColumn>(out this.mechanical, null).Finish().Add<StatColumn>(out this.biological, null).Finish().CloseStyle().Finish().Add<TextWrapper>(out this.tags, null).Margin(22f, 22f, 10f, 20f).Finish().OpenStyle(StyleSheet.LikesDislikes).Add<MiniTitle>(out this.likesTitle, null).Text(SS.Get("likes")).Margin(10, 10, 0, 0).Padding(30f, 30f, 0f, 0f).Finish().OpenStyle(StyleSheet.Likes).Add<TextWrapper>(out this.likes, null).Margin(22f, 22f, 10f, 20f).Finish().CloseStyle().Add<MiniTitle>(out this.dislikesTitle, null).Text(SS.Get("dislikes")).Margin(10, 10, 0, 0).Padding(30f, 30f, 0f, 0f).Finish().OpenStyle(StyleSheet.Dislikes).Add<TextWrapper>(out this.dislikes, null).Margin(22f, 22f, 10f, 20f).Finish().CloseStyle().CloseStyle().Finish();
		}

		public override void Style()
		{
			base.Style();
		}

		public void UpdateValues(ObjectData hoverObject, ObjectData objectInHand, ObjectSpec specInHand)
		{
			// With no tank under the cursor there is nothing to compare against, so the else
			// branch only hides the panel.
			if (hoverObject.tank != null)
			{
				SetText text = SetText.Get();
				// The pool's current bioload is compared with the tank volume further down to
				// decide whether the size change is drawn in red.
				SystemPool pool = ModelThread.model.systemManager.GetPoolByNodeObject(hoverObject);
				// Baseline point sums; the ecology, science and prestige changes are the sums with
				// the addition minus these.
				PointValueSet pointValueSet = hoverObject.pointGenerator.GetPointSums();
				double mechanical = 0.0;
				double biological = 0.0;
				double size = 0.0;
				double dp = 0.0;
				double dp2 = 0.0;
				double dp3 = 0.0;
				string likesString = null;
				string dislikesString = null;
				string tagString = null;
				// Every value starts at zero, so a held object lacking chemistry, animal data or
				// animal stats adds nothing to those columns.
				if (objectInHand != null)
				{
					if (objectInHand.chemistry != null)
					{
						mechanical = objectInHand.chemistry.GetMechanical();
						biological = objectInHand.chemistry.GetNitrateReacting();
					}
					if (objectInHand.animal != null)
					{
						size = objectInHand.animal.size;
					}
					if (objectInHand.Get<AnimalStats>(Events.GetAnimalStats) != null)
					{
						PointValueSet pointValueSetWithAddition = hoverObject.pointGenerator.GetPointSumsWithAddition(objectInHand);
						// For example, if the tank's ecology sum is 9 and adding the held animal
						// makes it 12, dp is 3 and the ecology column shows + 3.
						dp = pointValueSetWithAddition[PointType.Ecology] - pointValueSet[PointType.Ecology];
						dp2 = pointValueSetWithAddition[PointType.Science] - pointValueSet[PointType.Science];
						dp3 = pointValueSetWithAddition[PointType.Prestige] - pointValueSet[PointType.Prestige];
					}
					tagString = objectInHand.GetSpec().GetTagsString();
				}
				// Runs after the object-in-hand block, so when both are given each value the spec
				// sets replaces the object's, while values the spec leaves unset keep the
				// object's.
				if (specInHand != null)
				{
					if (specInHand.chemistry != null)
					{
						mechanical = specInHand.chemistry.mechanical;
						biological = specInHand.chemistry.nitrateReacting;
					}
					if (specInHand.animal != null)
					{
						size = (double)specInHand.animal.startingSize;
					}
					if (specInHand.Get<AnimalStats>(Events.GetAnimalStats) != null)
					{
						PointValueSet pointValueSetWithAddition2 = hoverObject.pointGenerator.GetPointSumsWithAddition(specInHand);
						dp = pointValueSetWithAddition2[PointType.Ecology] - pointValueSet[PointType.Ecology];
						dp2 = pointValueSetWithAddition2[PointType.Science] - pointValueSet[PointType.Science];
						dp3 = pointValueSetWithAddition2[PointType.Prestige] - pointValueSet[PointType.Prestige];
					}
					tagString = specInHand.GetTagsString();
				}
				// Red when the pool would exceed the tank volume: a pool bioload of 90 plus a size
				// of 15 gives 105, which is over a volume of 100.
				if (pool.bioload + size > (double)hoverObject.tank.GetVolume())
				{
					text.Add(this.bioload, StatColumn.GetText("size", "<#f00>" + size.ToString("+ 0") + "</color>"), size > 0.0);
				}
				else
				{
					text.Add(this.bioload, StatColumn.GetText("size", size.ToString("+ 0")), size > 0.0);
				}
				// Each value is passed with a flag that is true only when the value is positive.
				text.Add(this.mechanical, StatColumn.GetText("mechanical", mechanical, "+ 0.0"), mechanical > 0.0);
				text.Add(this.biological, StatColumn.GetText("biological", biological, "+ 0.0"), biological > 0.0);
				text.Add(this.ecology, StatColumn.GetText("ecology", dp, "+ 0"), dp > 0.0);
				text.Add(this.science, StatColumn.GetText("science", dp2, "+ 0"), dp2 > 0.0);
				text.Add(this.prestige, StatColumn.GetText("prestige", dp3, "+ 0"), dp3 > 0.0);
				text.Add(this.likes, likesString, likesString != null && likesString != string.Empty);
				text.Add(this.dislikes, dislikesString, dislikesString != null && dislikesString != string.Empty);
				text.Add(this.tags, tagString, this.tags != null);
				// Text updates go through the SetText batch; the delegate below then activates the
				// panel and shows each likes or dislikes title only when its text is non-empty.
				text.DoOnRenderThread(0f);
				RenderThread.Do(this.id, delegate
				{
					this.gameObject.SetActive(true);
					this.likesTitle.gameObject.SetActive(likesString != null && likesString != string.Empty);
					this.dislikesTitle.gameObject.SetActive(dislikesString != null && dislikesString != string.Empty);
				});
			}
			else
			{
				RenderThread.Do(this.id, delegate
				{
					this.gameObject.SetActive(false);
				});
			}
		}

		private string SetChangeTags(string text)
		{
			return text;
		}

		/// <summary>
		/// The stat columns, tags text and likes and dislikes widgets below are all assigned
		/// through out parameters in CreateUI.
		/// </summary>
		private StatColumn ecology;

		private StatColumn science;

		private StatColumn prestige;

		private StatColumn bioload;

		private StatColumn mechanical;

		private StatColumn biological;

		private TextWrapper tags;

		private MiniTitle likesTitle;

		private TextWrapper likes;

		private MiniTitle dislikesTitle;

		private TextWrapper dislikes;
	}
}
