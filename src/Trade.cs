/*
 * Shows a message's trade as a single row of grid buttons, one per wanted item, ticked when filled
 * and desaturated when still open, plus a closing text once every item is filled. Model data is
 * read on the model thread and the grid is filled on the render thread. Clicking an open item
 * checks the object held by the player against that want, and a match fills it, removes the
 * object, reloads the message view and, when all wants are filled, completes the trade.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Trade : Layout {
	private ObjectGrid grid;
	private MessageData mData;
	private bool newMessage;
	private TextWrapper afterTrade;

	public override void CreateUI() {
		base.CreateUI();
		Add(out grid)
			.OnClickFullData(ClickOnContents)
			.CellSize(120, 120)
			.Contraint(UnityEngine.UI.GridLayoutGroup.Constraint.FixedRowCount, 1)
			.FlexibleWidth(0)
			.Finish();

		Vertical()
			.ChildAlignment(TextAnchor.UpperCenter)
			.ScaledSpacing(25)
			.Padding(0,0,0,20)
			.DisableChildForceExpandWidth()
			.DisableChildForceExpandHeight();

		this.OpenStyle(StyleSheet.MessageReply);
		this.OpenStyle(StyleSheet.MessageChosenReply);
		Add(out afterTrade)
			.Finish();
		this.CloseStyle();
		this.CloseStyle();
	}

	public override void Style() {
		base.Style();
	}

	public Trade NewMessage() {
		this.newMessage = true;
		return this;
	}

	/// <summary>
	/// The panel starts hidden and becomes visible only in the render callback after the model
	/// thread has built the list.
	/// </summary>
	internal void SetTrade(MessageData mData) {
		this.grid.ReturnContentsButtonsToPool();
		gameObject.SetActive(false);
		if (mData == null)
			return;
		
		this.mData = mData;
		if (mData.trade != null) {
			// Records are built on the model thread because they read model objects and trade
			// state.
			ModelThread.Do(()=>{
				List<ObjectButton.Data> contentsList = new List<ObjectButton.Data>();
				int i = 0;
				bool allFilled = true;
				foreach (var want in mData.trade.want) {
					ObjectButton.Data od;
					// A nonzero template shows that specific object, with mood reset to 0 and its
					// spec name; otherwise the spec is looked up by id.
					if (want.template != 0) {
						var objectData = ModelThread.model.GetObjectByUID(want.template);
						od = new ObjectButton.Data(objectData);
						od.mood = 0;
						od.name = objectData.GetSpecDisplayName();
					}
					else {
						od = new ObjectButton.Data(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[want.id]);
					}
					// The record's id is replaced by the want's index so ClickOnContents can find
					// the want again.
					od.id = i.ToString();
					if (want.fullyGrown) {
						od.name += "\n" + SS.Get("tradeFullyGrown");
					}
					else if (want.notFullyGrown) {
						od.name += "\n" + SS.Get("tradeNotFullyGrown");
					}
					// Filled wants get a tick; open ones are desaturated, which is also how a
					// click tells an open want apart.
					if (want.filled) {
						od.addTick = true;
						contentsList.Add(od);
					}
					else {
						od.desaturate = true;
						contentsList.Add(od);
						allFilled = false;
					}
					i++;
				}

				RenderThread.Do(()=>{
					gameObject.SetActive(true);
					rectTransform.SetAsLastSibling();
					grid.SetObjectsAndNames(contentsList);
					if (allFilled) {
						var inserts = mData.inserts != null ? mData.inserts.SSAll().ToArray() : new string[0];
						this.afterTrade.gameObject.SetActive(true);
						this.afterTrade.Text(SS.Get(mData.id + ".afterTrade", inserts));
					}
					else {
						this.afterTrade.gameObject.SetActive(false);
					}
				});
			});
		}
		else {
			this.gameObject.SetActive(false);
		}
		rectTransform.SetAsLastSibling();
	}

	/// <summary>
	/// Only desaturated, i.e. open, wants react to a click.
	/// </summary>
	private void ClickOnContents(ObjectButton.Data data) {
		if (data.desaturate) {
			ModelThread.Do(()=>{
				var index = int.Parse(data.id);
				var playerDraggingData = ModelThread.model.playerData.handData.GetFirstObject();
				var want = mData.trade.want[index];
				if (playerDraggingData != null) {
					// The held object matches if its spec equals the record's spec, or if a
					// template is set and TemplateMatch accepts it.
					if (data.spec == playerDraggingData.GetSpec() || TemplateMatch(data.o, playerDraggingData)) {
						// Growth rules only apply when the offered object is an animal.
						if (want.fullyGrown && playerDraggingData.animal != null && !playerDraggingData.animal.IsFullyGrown()) {
							RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("offeredItemIsNotFullyGrown")));
						}
						else if (want.notFullyGrown && playerDraggingData.animal != null && playerDraggingData.animal.IsFullyGrown()) {
							RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("offeredItemIsFullyGrown")));
						}
						else {
							// Each return below ends the check as soon as one want is still open,
							// so completion runs only when every want is filled.
							want.filled = true;
							ModelThread.model.playerData.handData.RemoveFirstObjectFromGame();
							RenderThread.Do(()=>{
								if (newMessage)
									SingletonPrefab<Backbone>.instance.gameUI.newMessage.Reload();
								else
									SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
							});
							foreach (var tradeWant in mData.trade.want) {
								if (!tradeWant.filled) {
									return;
								}
							}
							mData.trade.complete = true;
							ModelThread.model.playerData.scenario.Do(mData.trade.doOnComplete);
							RenderThread.Do(()=>{
								SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("tradeComplete"));
								GlobalSave.instance.AddValue("trades");
							});
						}
					}
					else {
						RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("offeredItemDoesNotMatchTrade")));
					}
				}
				else {
					RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("pickUpCorrectObjectAndDropHereToCompleteTrade")));
				}
			});
		}
	}

	/// <summary>
	/// With breeding present, both objects must have no parent data, or parent data with the same
	/// hue and pattern; without breeding, an equal spec is enough.
	/// </summary>
	private bool TemplateMatch(ObjectData template, ObjectData offer) {
		if (template != null && template.GetSpec() == offer.GetSpec()) {
			if (template.model.IsBreedingPresent()) {
				var tcore = template.model.playerData.autoBreedingManager.GetParentData(template.uid);
				var ocore = template.model.playerData.autoBreedingManager.GetParentData(offer.uid);
				if (tcore == null) {
					return ocore == null;
				}
				if (ocore == null) {
					return false;
				}
				return tcore.hue == ocore.hue && tcore.pattern == ocore.pattern;
			}
			return true;
		}
		return false;
	}
}
