/*
 * Four window panels for single objects: a vending machine price editor, a list of pump or
 * connector links, a podium talk scheduler and an autofeeder food picker. Each builds its widgets
 * in CreateUI, and UpdateValues reads the object and model into locals, then queues one
 * RenderThread.Do keyed by the instance id that fills the widgets and shows the panel, or hides it
 * otherwise. Price, disconnect and dropdown callbacks change the model inside ModelThread.Do,
 * acting on the object remembered by the last UpdateValues call, and none of them redraws the
 * panel itself.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WindowComponents
{
	public class VendingMachine : Layout, IWindowComponent
	{
		public override void CreateUI()
		{
			base.CreateUI();
			this.id = base.GetInstanceID().ToString();
			// Top to bottom: the cost text, a row holding the price label, a left arrow (the same
			// image turned 180 degrees) that lowers the price, the price text and a right arrow
			// that raises it, then the profit and profit-per-day texts.
			this.Vertical().DisableChildForceExpandWidth().DisableChildForceExpandHeight().ChildAlignment(TextAnchor.UpperCenter).Padding(0f, 0f, 5f, 5f).Anchor(UIAnchor.BottomCenter, false).Width(288f).OpenStyle(StyleSheet.VendingMachinePriceText).Add<TextWrapper>(out this.cost, null).Alignment(TextAlignmentOptions.Midline).Finish().Add<Layout>(null).Horizontal().DisableChildForceExpandWidth().DisableChildForceExpandHeight().Padding(20f, 20f, 0f, 0f).ChildAlignment(TextAnchor.MiddleCenter).Height(44f, false).OpenStyle(StyleSheet.VendingMachinePriceToggle).Add<TextWrapper>(null).Text(SS.Get("priceLabel")).Alignment(TextAlignmentOptions.Midline).Height(44f, false).Width(100f).Finish().Add<FlatImageButton>(null).Image("arrow_button2", 0.5f).Rotate(180).OnClick(new Action(this.DecreasePrice)).Height(44f, false).Width(20f).SoundId("change_price").Finish().Add<TextWrapper>(out this.price, null).Alignment(TextAlignmentOptions.Midline).Height(44f, false).Width(50f).Finish().Add<FlatImageButton>(null).Image("arrow_button2", 0.5f).Rotate(0).OnClick(new Action(this.IncreasePrice)).Height(44f, false).Width(20f).SoundId("change_price").Finish().CloseStyle().Finish().Add<TextWrapper>(out this.profit, null).Alignment(TextAlignmentOptions.Midline).Finish().Add<TextWrapper>(out this.profitPerDay, null).Alignment(TextAlignmentOptions.Midline).Margin(0f, 0f, 15f, 5f).Finish().CloseStyle().Finish();
		}

		public override void Style()
		{
			base.Style();
		}

		public void UpdateValues(ObjectData cachedObject)
		{
			// All three must be present; without the model the price lookup below could not run,
			// so the panel is hidden instead.
			if (cachedObject != null && cachedObject.vendingMachine != null && ModelThread.model != null)
			{
				this.currentObject = cachedObject;
				string cost = cachedObject.vendingMachine.GetCostString();
				// The price comes from playerData.values keyed by specId, so every vending machine
				// of the same spec shares one price and the arrows change all of them.
				int priceValue = ModelThread.model.playerData.values[cachedObject.specId];
				string profit = cachedObject.vendingMachine.GetProfitString();
				string profitPerDay = cachedObject.vendingMachine.GetProfitPerDayString();
				// Strings are read here, before the delegate is queued, and only the captured
				// locals are used inside it.
				RenderThread.Do(this.id, delegate
				{
					this.cost.Text(cost);
					this.price.Text(Utility.GetMoneyString(priceValue, 0.78f));
					this.profit.Text(profit);
					this.profitPerDay.Text(profitPerDay);
					this.gameObject.SetActive(true);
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

		/// <summary>
		/// Raises the shared price for the current object's spec by one on the model thread;
		/// currentObject must have been set by UpdateValues first.
		/// </summary>
		private void IncreasePrice()
		{
			ModelThread.Do(delegate
			{
				ModelThread.model.playerData.values[this.currentObject.specId]++;
			});
		}

		/// <summary>
		/// Lowers the shared price by one in the same way.
		/// </summary>
		private void DecreasePrice()
		{
			ModelThread.Do(delegate
			{
				ModelThread.model.playerData.values[this.currentObject.specId]--;
			});
		}

		public void PostDismiss()
		{
		}

		/// <summary>
		/// Set by UpdateValues and used by the price buttons; PostDismiss leaves it in place.
		/// </summary>
		private ObjectData currentObject;

		private TextWrapper cost;

		private TextWrapper price;

		private TextWrapper profit;

		private TextWrapper profitPerDay;

		private TextWrapper details;
	}

	public class ConnectTo : Layout, IWindowComponent
	{
		public override void CreateUI()
		{
			base.CreateUI();
			this.id = base.GetInstanceID().ToString();
			// Four columns across 295 units: left click opens or starts a connection, right click
			// disconnects, and hovering shows a matching tooltip.
			this.Vertical().Add<ObjectGrid>(out this.tankButtonGrid, null).OnClick(new Action<ObjectData>(this.ClickOnConnected)).OnRightClick(new Action<ObjectData>(this.DisconnectTank)).OnHoverOver(new Action<ObjectData>(this.HoverOverConnected)).OnHoverOut(new Action<ObjectData>(this.HoverOutTank)).ColumnsAndWidth(4, 295f).Finish().Finish();
		}

		public override void Style()
		{
			base.Style();
		}

		public void UpdateValues(ObjectData cachedObject)
		{
			// Shown for objects with either a pump or a connectTo part.
			if (cachedObject.pump != null || cachedObject.connectTo != null)
			{
				this.cachedObject = cachedObject;
				List<ObjectButton.Data> objectList = new List<ObjectButton.Data>();
				// Connected objects come from an event, and the pooled list is returned right
				// after its items are copied into button data, so it must not be kept.
				List<ObjectData> connectedObjects = cachedObject.Get<List<ObjectData>>(Events.GetConnectedObjects);
				if (connectedObjects != null)
				{
					foreach (ObjectData objData in connectedObjects)
					{
						objectList.Add(new ObjectButton.Data(objData));
					}
				}
				connectedObjects.ReturnToListPool<ObjectData>();
				string connectLabel = SS.Get(cachedObject.Get<string>(Events.GetConnectLabel));
				// Pads the grid with placeholder buttons carrying the connect label up to the
				// connect limit; with a limit of 3 and one connected object, two placeholders are
				// added, and none are added when the list already reaches the limit.
				while (objectList.Count < cachedObject.Get<int>(Events.GetConnectLimit))
				{
					objectList.Add(new ObjectButton.Data(connectLabel));
				}
				RenderThread.Do(this.id, delegate
				{
					this.gameObject.SetActive(true);
					this.tankButtonGrid.SetObjectsAndNames(objectList);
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

		/// <summary>
		/// Real objects open their own window; a null object is a placeholder, so the pipe
		/// connector tool is started from the cached object unless it is already the current tool.
		/// </summary>
		private void ClickOnConnected(ObjectData obj)
		{
			if (obj != null)
			{
				SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(obj);
				return;
			}
			if (SingletonPrefab<Backbone>.instance.control.currentTool != PipeConnectorTool.instance)
			{
				PipeConnectorTool.instance.SetStartObjectAndTool(this.cachedObject, NoTool.instance);
				SingletonPrefab<Backbone>.instance.control.currentTool = PipeConnectorTool.instance;
			}
		}

		/// <summary>
		/// Runs on the model thread, asking the cached connector to drop the clicked object.
		/// </summary>
		private void DisconnectTank(ObjectData obj)
		{
			ModelThread.Do(delegate
			{
				this.cachedObject.Do(Events.DisconnectObjectFromConnector, obj);
			});
		}

		/// <summary>
		/// Tooltips are keyed by the object, or by the pumpwindow string for placeholders, and
		/// HoverOutTank hides them with the same key.
		/// </summary>
		private void HoverOverConnected(ObjectData obj)
		{
			if (obj != null)
			{
				SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get("rightClickToDisconnectTank"), obj, false);
				return;
			}
			SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get("clickToConnectTank"), "pumpwindow", false);
		}

		private void HoverOutTank(ObjectData obj)
		{
			if (obj != null)
			{
				SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(obj);
				return;
			}
			SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip("pumpwindow");
		}

		public void PostDismiss()
		{
			// Clears the connector used by the click and disconnect handlers once the window is
			// dismissed.
			this.cachedObject = null;
		}

		private ObjectData cachedObject;

		private ObjectGrid tankButtonGrid;
	}

	public class Podium : Layout, IWindowComponent
	{
		public override void CreateUI()
		{
			base.CreateUI();
			this.id = base.GetInstanceID().ToString();
			// A heading, a one-unit rule, then labelled dropdowns for talk topic, start time and
			// days between talks, the next-talk line and a spacer; each dropdown reports to its
			// own handler.
			this.Vertical().Padding(19f, 19f, 0f, 0f).ChildAlignment(TextAnchor.UpperCenter).OpenStyle(StyleSheet.StaffTitle).OpenStyle(StyleSheet.StaffSubTitle).Add<TextWrapper>(null).Text(SS.Get("talkInfo")).Alignment(TextAlignmentOptions.Midline).Margin(0f, 0f, 22f, 2f).FlexibleHeight(0f).Finish().CloseStyle().CloseStyle().OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>(null).FixedHeight(1f).Finish().CloseStyle().OpenStyle(StyleSheet.MiniMiniTitle).Add<TextWrapper>(null).Text(SS.Get("talkTopic")).Alignment(TextAlignmentOptions.MidlineLeft).Margin(9f, 0f, 17f, 2f).FlexibleHeight(0f).Finish().CloseStyle().OpenStyle(StyleSheet.WindowDropdown).Add<DropdownWrapper>(out this.talkSelector, null).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.WindowDropdown).SetScrollbarStyle(StyleSheet.WindowDropdownScrollbar).SetItemHeight(40).SetOnSelected(new Action<DropdownData>(this.OnTalkOptionSelected)).Width(75f).Height(40f, false).Finish().CloseStyle().OpenStyle(StyleSheet.MiniMiniTitle).Add<TextWrapper>(null).Text(SS.Get("talkStartTime")).Alignment(TextAlignmentOptions.MidlineLeft).Margin(9f, 0f, 17f, 2f).FlexibleHeight(0f).Finish().CloseStyle().OpenStyle(StyleSheet.WindowDropdown).Add<DropdownWrapper>(out this.timeSelector, null).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.WindowDropdown).SetScrollbarStyle(StyleSheet.WindowDropdownScrollbar).SetItemHeight(40).SetOnSelected(new Action<DropdownData>(this.OnTimeOptionSelected)).Width(75f).Height(40f, false).Finish().CloseStyle().OpenStyle(StyleSheet.MiniMiniTitle).Add<TextWrapper>(null).Text(SS.Get("talkDaysBetween")).Alignment(TextAlignmentOptions.MidlineLeft).Margin(9f, 0f, 17f, 2f).FlexibleHeight(0f).Finish().CloseStyle().OpenStyle(StyleSheet.WindowDropdown).Add<DropdownWrapper>(out this.daysBetweenTalksSelector, null).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.WindowDropdown).SetScrollbarStyle(StyleSheet.WindowDropdownScrollbar).SetItemHeight(40).SetOnSelected(new Action<DropdownData>(this.OnDaysBetweenSelected)).Width(75f).Height(40f, false).Finish().CloseStyle().OpenStyle(StyleSheet.NextTalk).Add<TextWrapper>(out this.daysUntilNext, null).Alignment(TextAlignmentOptions.MidlineLeft).Margin(9f, 0f, 17f, 2f).FlexibleHeight(0f).Finish().CloseStyle().Add<Spacer>(null).Height(20f, false).Finish().Finish();
		}

		public override void Style()
		{
			base.Style();
		}

		private void OnTalkOptionSelected(DropdownData d)
		{
			ModelThread.Do(delegate
			{
				// The selected option's context carries the TalkData attached when UpdateValues
				// built the talk options.
				this.cachedPodiumObject.podium.talkType = (TalkData)d.context;
			});
		}

		private void OnTimeOptionSelected(DropdownData d)
		{
			ModelThread.Do(delegate
			{
				// The dropdown's number is passed as the hour; the current-hour entry in
				// UpdateValues stores the hour the same way.
				this.cachedPodiumObject.podium.SetTalkHour(d.number);
			});
		}

		private void OnDaysBetweenSelected(DropdownData d)
		{
			ModelThread.Do(delegate
			{
				this.cachedPodiumObject.podium.daysBetweenTalks = d.number;
			});
		}

		public void UpdateValues(ObjectData cachedObject)
		{
			if (cachedObject.podium != null)
			{
				this.cachedPodiumObject = cachedObject;
				TalkData talk = cachedObject.podium.talkType;
				// The current choice uses the same name-plus-insert id as the options below but
				// carries no TalkData context.
				DropdownData currentTalk = new DropdownData(talk.name + talk.insert, talk.GetDisplayString(true), null);
				List<DropdownData> talkChoices = new List<DropdownData>();
				foreach (TalkData talkData in this.cachedPodiumObject.podium.GetAvailableTalks())
				{
					talkChoices.Add(new DropdownData(talkData.name + talkData.insert, talkData.GetDisplayString(true), talkData));
				}
				int hour = cachedObject.podium.talkHour;
				// The hour times TicksInHour gives the tick count formatted as the label, so hour
				// 14 becomes fourteen hours' worth of ticks.
				DropdownData currentHour = new DropdownData(hour, DateAndTimeControls.GetTime((long)hour * DateAndTimeData.TicksInHour), null);
				List<DropdownData> timeChoices = this.cachedPodiumObject.podium.GetAvailableTimes();
				int betweenTalks = cachedObject.podium.daysBetweenTalks;
				DropdownData currentBetween = new DropdownData(betweenTalks, betweenTalks.ToString(), null);
				List<DropdownData> betweenChoices = this.cachedPodiumObject.podium.GetBetweenDays();
				// A non-negative timer turns into -1, which the render step reads as a talk in
				// progress; otherwise the stored day count is used.
				int daysUntilNextTalk = (cachedObject.podium.timer >= 0) ? -1 : cachedObject.podium.daysUntilNextTalk;
				RenderThread.Do(this.id, delegate
				{
					this.gameObject.SetActive(true);
					this.talkSelector.SetOptions(talkChoices, null);
					this.talkSelector.SetCurrentDropdownData(currentTalk);
					this.timeSelector.SetOptions(timeChoices, null);
					this.timeSelector.SetCurrentDropdownData(currentHour);
					this.daysBetweenTalksSelector.SetOptions(betweenChoices, null);
					this.daysBetweenTalksSelector.SetCurrentDropdownData(currentBetween);
					// Three cases: -1 shows the talk is underway, 0 that it is today, and any
					// other count is formatted in days through DayTick.
					if (daysUntilNextTalk == -1)
					{
						this.daysUntilNext.Text(SS.Get("talkIsUnderway"));
						return;
					}
					if (daysUntilNextTalk == 0)
					{
						this.daysUntilNext.Text(SS.Get("nextTalkIsToday"));
						return;
					}
					this.daysUntilNext.Text(SS.Get("xDaysUntilNextTalk", new object[]
					{
						new DayTick(daysUntilNextTalk, 0).ToDays()
					}));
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

		public void PostDismiss()
		{
		}

		private DropdownWrapper talkSelector;

		private DropdownWrapper timeSelector;

		private DropdownWrapper daysBetweenTalksSelector;

		private TextWrapper daysUntilNext;

		private ObjectData cachedPodiumObject;
	}

	public class Autofeeder : Layout, IWindowComponent
	{
		public override void CreateUI()
		{
			base.CreateUI();
			this.id = base.GetInstanceID().ToString();
			this.Vertical().Padding(19f, 19f, 0f, 0f).ChildAlignment(TextAnchor.UpperCenter).OpenStyle(StyleSheet.MiniMiniTitle).Add<TextWrapper>(null).Text(SS.Get("autofeederFoodTypeTitle")).Alignment(TextAlignmentOptions.MidlineLeft).Margin(9f, 0f, 17f, 2f).FlexibleHeight(0f).Finish().CloseStyle().OpenStyle(StyleSheet.WindowDropdown).Add<DropdownWrapper>(out this.foodSelector, null).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.WindowDropdown).SetScrollbarStyle(StyleSheet.WindowDropdownScrollbar).SetHeight(300f).SetItemHeight(40).SetOnSelected(new Action<DropdownData>(this.OnFoodSelected)).Width(75f).Height(40f, false).Finish().CloseStyle().Add<Spacer>(null).Height(20f, false).Finish().Finish();
		}

		public override void Style()
		{
			base.Style();
		}

		private void OnFoodSelected(DropdownData d)
		{
			ModelThread.Do(delegate
			{
				// The option id is the item name, or nothing for the empty choice.
				this.cachedAutofeederObject.autofeeder.SetFoodType(d.id);
			});
		}

		public void UpdateValues(ObjectData cachedObject)
		{
			if (cachedObject.autofeeder != null)
			{
				this.cachedAutofeederObject = cachedObject;
				string foodTypeBeforeNull = cachedObject.autofeeder.foodType;
				// A null food type is shown as the nothing option.
				string foodType = foodTypeBeforeNull ?? "nothing";
				DropdownData currentChoice = new DropdownData(foodType, SS.Get(foodType), null);
				List<DropdownData> allChoices = new List<DropdownData>();
				// Options come from unlocked store specs tagged foodDispenser, using each spec's
				// first item box item, kept only if this autofeeder can hold it; nothing is always
				// added last, so with two unlocked specs and one allowed item the list has two
				// entries.
				foreach (ObjectSpec objSpec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("foodDispenser"))
				{
					if (ModelThread.model.playerData.unlockableManager.IsUnlocked(objSpec))
					{
						string itemName = objSpec.itemBox.items[0];
						if (cachedObject.autofeeder.CanHaveItem(itemName))
						{
							allChoices.Add(new DropdownData(itemName, SS.Get(itemName), null));
						}
					}
				}
				allChoices.Add(new DropdownData("nothing", SS.Get("nothing"), null));
				RenderThread.Do(this.id, delegate
				{
					this.gameObject.SetActive(true);
					this.foodSelector.SetOptions(allChoices, null);
					this.foodSelector.SetCurrentDropdownData(currentChoice);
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

		public void PostDismiss()
		{
		}

		private DropdownWrapper foodSelector;

		private TextWrapper status;

		/// <summary>
		/// Set by UpdateValues and read by OnFoodSelected on the model thread.
		/// </summary>
		private ObjectData cachedAutofeederObject;
	}
}
