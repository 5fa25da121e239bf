/*
 * Renders one message's body into a scrolling vertical table made from pooled text, image, raw
 * image, 3D model and info-button elements. SetMessage first returns every pooled element and
 * hides the contents grid and the level-up panel. It then either shows only the level-up panel, or
 * walks numbered string keys to append body sections, adds objective summaries drawn from the
 * message's buttons, and refreshes the reply, trade and enclosed-contents parts. The last message
 * shown is cached, so Reload, ReloadContentsGrid and clicks in the contents grid rebuild that same
 * view. Model reads are queued with ModelThread.Do and UI changes with RenderThread.Do.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DigitalRuby.PyroParticles;

public class MessageArea : UIObject
{
	ObjectPoolContainer textPool;
	ObjectPoolContainer imagePool;
	ObjectPoolContainer rawImagePool;
	ObjectPoolContainer modelPool;
	ObjectPoolContainer infoPool;
	ObjectGrid objectGrid;
	Layout table;
	ScrollViewWrapperPanel scrollView;
	Reply reply;
	Trade trade;

	LevelUp levelUp;

	/// <summary>
	/// Message last passed to SetMessage, possibly null. The next call compares against it to
	/// decide whether to keep the scroll position.
	/// </summary>
	MessageData cachedMessageData;
	/// <summary>
	/// Set by NewMessage and passed to the level-up panel; nothing here clears it.
	/// </summary>
	bool newMessage = false;

	/// <summary>
	/// Each pool's create method adds its new element into table, so pooled sections share one
	/// vertical layout with the reply, trade and grid children added here.
	/// </summary>
	public override void CreateUI()
	{
		Add(out textPool).SetCreateMethod(CreateText).Finish();
		Add(out imagePool).SetCreateMethod(CreateImage).Finish();
		Add(out rawImagePool).SetCreateMethod(CreateRawImage).Finish();
		Add(out modelPool).SetCreateMethod(CreateModel).Finish();
		Add(out infoPool).SetCreateMethod(CreateInfo).Finish();

		OpenStyle(StyleSheet.MessageAreaBackground)
		.Add(out scrollView)
			.AddScrollBar(18f)
			.Anchor(UIAnchor.Stretch)
			.Finish()
		.CloseStyle();

		Add(out table)
		.Vertical()
		.ChildAlignment(TextAnchor.UpperCenter)
		.DisableChildForceExpandWidth()
		.DisableChildForceExpandHeight()
		.Padding(20f, 20f, 20f, 20f)
		.Anchor(UIAnchor.StretchHorizontal)
			.Add(out reply)
				.Finish()
			.Add(out trade)
				.Finish()
			.Add(out objectGrid)
				.OnClick(ClickOnContents)
				.Maskable()
				.CellSize(90)
				.FlexibleWidth()
				.Finish()
		.Finish();

		// The table is the scroll view's content. Fitting its height to the preferred size lets it
		// grow with appended sections, while its width follows the stretch anchor.
		scrollView.SetScrollableArea(table.rectTransform);
		table.Offset(0f, 0f, 0f, 0f);
		table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		table.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
	}

	public override void Style()
	{

	}

	/// <summary>
	/// Puts this area in new-message mode and forwards that mode to reply and trade. It returns
	/// this so the call can be chained inside a builder.
	/// </summary>
	public MessageArea NewMessage()
	{
		reply.NewMessage();
		trade.NewMessage();
		newMessage = true;
		return this;
	}

	/// <summary>
	/// Pool factory for body text. It opens three style sheets so the text gets message styling,
	/// then closes the same number so the style stack stays balanced.
	/// </summary>
	LinkTextWrapper CreateText()
	{
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.MessageText);
		LinkTextWrapper tw;
		table.Add(out tw)
		.Alignment(TextAlignmentOptions.TopLeft)
		.Margin(0f, 0f, 27f, 27f)
		.Finish();
		CloseStyle();
		CloseStyle();
		CloseStyle();
		return tw;
	}

	ImageWrapper CreateImage()
	{
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		ImageWrapper iw;
		table.Add(out iw)
		.Finish();
		CloseStyle();
		CloseStyle();
		return iw;
	}

	RawImageWrapper CreateRawImage()
	{
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		RawImageWrapper iw;
		table.Add(out iw)
		.Finish();
		CloseStyle();
		CloseStyle();
		return iw;
	}

	/// <summary>
	/// Models get a fixed height of 120 and are made maskable so they clip to the scroll view.
	/// </summary>
	ModelWrapper CreateModel()
	{
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		ModelWrapper mw;
		table.Add(out mw).Height(120, false)
		.Finish();
		mw.SetMaskable();
		CloseStyle();
		CloseStyle();
		return mw;
	}

	/// <summary>
	/// Info buttons use the research button style at a fixed 307 by 166.
	/// </summary>
	ObjectInfoButton CreateInfo()
	{
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.ResearchObjectButton);
		ObjectInfoButton o;
		table.Add(out o)
		.Width(307)
		.Height(166, false)
		.Finish();
		o.SetMaskable();
		CloseStyle();
		CloseStyle();
		CloseStyle();
		return o;
	}

	/// <summary>
	/// Creates the level-up panel on first use. It is placed ahead of reply and trade and stays
	/// hidden until needed.
	/// </summary>
	void InstantiateLevelUpIfReq()
	{
		if (levelUp == null)
		{
			table.Add(out levelUp).Finish();
			levelUp.rectTransform.SetAsFirstSibling();
			levelUp.gameObject.SetActive(false);
		}
	}

	public void SetMessage(MessageData mData)
	{
		// Passing the same message again, as Reload does, keeps the scroll position; any other
		// message scrolls to the top.
		Clear(cachedMessageData == mData);
		cachedMessageData = mData;
		if (mData == null)
		{
			reply.SetReplies(null);
			trade.SetTrade(null);
			return;
		}

		// Opening a message clears its new flag.
		mData.isNew = false;

		// A level-up message shows only the level-up panel plus replies and trade. No numbered
		// sections, objectives or contents grid are built for it.
		if (mData.levelUp != 0)
		{
			InstantiateLevelUpIfReq();
			ObjectData od = ModelThread.model.GetObjectByUID(mData.levelUp);
			if (od != null)
			{ levelUp.SetStaffRenderThread(od, mData.uid, newMessage); }
			reply.SetReplies(mData);
			trade.SetTrade(mData);
			return;
		}

		// Inserts are resolved once and substituted into every section string.
		string[] inserts = (mData.inserts != null) ? mData.inserts.SSAll().ToArray() : new string[0];

		// Sections are numbered 0 to 98. Each index is tried as id.text.i, then id.image.i,
		// id.rawimage.i, id.model.i and id.infobutton.i, and the first key that exists wins. The
		// loop stops at the first index with none of them, so numbering must be contiguous: given
		// msg.text.0 and msg.text.2, only the first is shown.
		for (int i = 0; i <= 98; i++)
		{
			string key = mData.id + ".text." + i;
			if (SS.Exists(key))
			{
				LinkTextWrapper tw = textPool.GetInstance<LinkTextWrapper>();
				tw.Text(SS.Get(key, inserts));
				tw.LinkCallback(LinkCallback);
				tw.hover = false;
				tw.rectTransform.SetParent(table.rectTransform, false);
			}
			else
			{
				key = mData.id + ".image." + i;
				if (SS.Exists(key))
				{
					// The value is a sprite name, optionally followed by a comma and a hex colour.
					// Without a colour the tint is set to white, so a reused pooled image does not
					// keep its previous colour.
					string[] iData = SS.Get(key, inserts).Split(',');
					ImageWrapper iw = imagePool.GetInstance<ImageWrapper>();
					iw.Image(iData[0]);
					if (iData.Length > 1)
					{ iw.Color(Utility.ColorFromHex(iData[1])); }
					else
					{ iw.Color(Color.white); }
					iw.rectTransform.SetParent(table.rectTransform, false);
				}
				else
				{
					key = mData.id + ".rawimage." + i;
					if (SS.Exists(key))
					{
						string[] iData = SS.Get(key, inserts).Split(',');
						RawImageWrapper iw = rawImagePool.GetInstance<RawImageWrapper>();
						// Only the first comma field is used for raw images.
						LoadRawImage(iData[0], iw);
						iw.rectTransform.SetParent(table.rectTransform, false);
					}
					else
					{
						key = mData.id + ".model." + i;
						if (SS.Exists(key))
						{
							string oKey = SS.Get(key, inserts);
							ModelWrapper mw = modelPool.GetInstance<ModelWrapper>();
							int uid;

							// A numeric value is an object UID, and an unknown UID skips this
							// section. Any other value is a spec key; a missing key makes the
							// dictionary indexer throw, which is logged and also skips the
							// section.
							if (int.TryParse(oKey, out uid))
							{
								ObjectData od = ModelThread.model.GetObjectByUID(uid);
								if (od == null)
								{
									continue;
								}

								mw.Model(od);
							}
							else
							{
								ObjectSpec os = null;

								try
								{
									os = Backbone.instance.store.allObjectSpecs[oKey];
								}
								catch (Exception)
								{
									Debug.LogException(new Exception("Error: cannot find a spec for model in message: " + oKey));
								}

								if (os == null)
								{
									continue;
								}

								mw.Model(oKey);

								// Specs that have a mesh selector apply it to the shown model with
								// empty selection lists.
								if (os.fbx != null && os.fbx.selectMesh != null)
								{
									os.fbx.selectMesh.SelectMeshes(mw.vo,
												new List<int>(),
												new List<int>(),
												null,
												null);
								}
							}
							mw.rectTransform.SetParent(table.rectTransform, false);
							// Growth animation: the model starts at 0.75 scale, waits 0.3 s, eases
							// to 1.15 over 1.1 s, then to 1.05 over 0.1 s, and ends at 1.1 after
							// about 0.066 s more.
							if (mData.animateGrowth)
							{
								mw.rectTransform.localScale = Vector3.one * 0.75f;
								mw.WriggleIfAppropriate();
								Go.to(mw.rectTransform, 1.1f, new GoTweenConfig().scale(Vector3.one * 1.15f).setEaseType(GoEaseType.CubicOut).setDelay(0.3f)).setOnCompleteHandler((t) =>
			                    {
									Go.to(mw.rectTransform, 0.1f, new GoTweenConfig().scale(Vector3.one * 1.05f).setEaseType(GoEaseType.QuadOut)).setOnCompleteHandler((t2) =>
			                    	{
										Go.to(mw.rectTransform, 0.066f, new GoTweenConfig().scale(Vector3.one * 1.1f).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler((t3) =>
			                    		{
										});
									});
								});
							}
							else
							{
								mw.StopWrigglingIfAppropriate(); 
							}
						}
						else
						{
							key = mData.id + ".infobutton." + i;
							if (SS.Exists(key))
							{
								string sKey = SS.Get(key, inserts);
								ObjectInfoButton oib = infoPool.GetInstance<ObjectInfoButton>();
								ObjectSpec os = null;
								try
								{
									os = Backbone.instance.store.allObjectSpecs[sKey];
								}
								catch (Exception)
								{
									Debug.LogException(new Exception("Error: cannot find a spec for infobutton in message: " + sKey));
								}
								if (os != null)
								{
									oib.Spec(os, false, false, true, true);
									// The price is hidden only when the message id is exactly
									// "merchant".
									if (mData.id == "merchant")
									{
										oib.ShowPrice(false);
									}
									else
									{
										oib.ShowPrice(true);
									}
									oib.rectTransform.SetParent(table.rectTransform, false);
								}
							}
							else
							{
								// No key of any kind exists for this index, so the body ends here.
								break;
							}
						}
					}
				}
			}
		}

		// Side objectives started by any button's click actions are gathered into one text block.
		// When there are several, the "objectiveOr" string separates them.
		List<string> startObjectiveType = new List<string>();

		if (mData.buttons != null)
		foreach (MessageButton mb in mData.buttons)
		{
			foreach (ScenarioAction s in mb.doOnClick)
			{
				if (s.sideObjectiveStart != null)
				{
					startObjectiveType.Add(s.sideObjectiveStart);
				}
			}
		}

		if (startObjectiveType.Count > 0)
		{
			string content = string.Empty;

			foreach (string s in startObjectiveType)
			{
				if (content.Length > 0)
				{
					content += "\n\n" + SS.Get("objectiveOr") + "\n\n";
				}
				// sectionById is indexed directly, so each collected id must exist in the player's
				// scenario.
				ScenarioSection so = ModelThread.model.playerData.scenario.sectionById[s];
				content += SS.Get("objectivesListInMessage") + "\n";
				foreach (Objective o in so.objectives)
				{
					if (o.conditions == null)
					{
						content += SS.Get(o.id) + "</indent>\n";
					}
					else
					{
						content += " - <indent=5em>" + SS.Get(o.id, o.GetInserts(ModelThread.model)) + "</indent>\n";
					}
				}
				// Only the first non-zero money action in the section's start actions counts. If
				// there is one, the reward line fills "rewardNowAndAfter" with that money string
				// and the section's reward text.
				int money = 0;
				if (so.doOnStart != null)
				{
					foreach (ScenarioAction s2 in so.doOnStart)
					{
						if (s2.money != 0)
						{
							money = s2.money;
							break;
						}
					}
				}

				if (money != 0)
				{
					content += "\n" + SS.Get("rewardColon", new object[] { SS.Get("rewardNowAndAfter", new object[] {Utility.GetMoneyString(money), so.reward.GetString(inserts)}) });
				}
				else
				{
					content += "\n" + SS.Get("rewardColon", new object[] { so.reward.GetString(inserts) });
				}
			}
			LinkTextWrapper tw = textPool.GetInstance<LinkTextWrapper>();
			tw.Text(content);
			tw.rectTransform.SetParent(table.rectTransform, false);
		}

		reply.SetReplies(mData);
		trade.SetTrade(mData);
		// The enclosed-objects grid is filled last and asynchronously.
		ReloadContentsGrid(mData);
	}

	void Clear(bool sameMessage)
	{
		if (!sameMessage)
		{
			scrollView.ScrollToTop();
		}
		textPool.ReturnAllToPool();
		imagePool.ReturnAllToPool();
		foreach (RawImageWrapper riw in rawImagePool.GetObjectsInUse())
		{
			// Raw images are cleaned up before going back to the pool, because each one holds a
			// texture loaded from disc for its message.
			riw.CleanUp();
		}
		rawImagePool.ReturnAllToPool();
		modelPool.ReturnAllToPool();
		infoPool.ReturnAllToPool();
		objectGrid.ReturnContentsButtonsToPool();
		// The grid stays hidden until ReloadContentsGrid finds enclosed objects.
		objectGrid.gameObject.SetActive(false);
		if (levelUp != null)
		{
			levelUp.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Tries to pick up a grid object with no tool on the model thread. The grid is refreshed only
	/// if the pick-up succeeds.
	/// </summary>
	void ClickOnContents(ObjectData obj)
	{
		ModelThread.Do(() =>
		{
			if (ModelThread.model.playerData.handData.AttemptPickUp(obj, NoTool.instance))
			{
				RenderThread.Do(() =>
				{
					ReloadContentsGrid(cachedMessageData);
				});
			}
		});
	}
	public void ReloadContentsGrid()
	{
		ReloadContentsGrid(cachedMessageData);
	}
	/// <summary>
	/// Reads the enclosed objects on the model thread, unlocking each object's spec tags as it
	/// goes. It then shows the grid on the render thread as the table's last child. A null list
	/// leaves the grid hidden. Up to six objects sit in one fixed row; seven or more let the grid
	/// wrap.
	/// </summary>
	void ReloadContentsGrid(MessageData mData)
	{
		if (mData == null)
		{
			return;
		}
		ModelThread.Do(() =>
		{
			List<ObjectData> list = mData.GetEnclosed(ModelThread.model);

			if (list != null)
			{
				List<ObjectButton.Data> contentsList = new List<ObjectButton.Data>();
				if (list != null)
				foreach (ObjectData o in list)
				{
					contentsList.Add(new ObjectButton.Data(o));
					ModelThread.model.playerData.unlockableManager.UnlockTags(o.GetSpec());
				}

				RenderThread.Do(() =>
				{
	            	objectGrid.gameObject.SetActive(true);
	            	objectGrid.rectTransform.SetAsLastSibling();
					if (contentsList.Count <= 6)
					{
						objectGrid.Contraint(GridLayoutGroup.Constraint.FixedRowCount, 1);

					}
					else
					{
						objectGrid.Contraint(GridLayoutGroup.Constraint.Flexible, 0);
					}
					objectGrid.SetObjectsAndNames(contentsList);
				});
				
			}
		});
	}
	/// <summary>
	/// A lastSelected of -1 forces a rebuild of the cached message. Otherwise the message is
	/// rebuilt only if it is still the list's selection, and cleared if the selection moved. With
	/// nothing cached, nothing happens.
	/// </summary>
	internal void Reload(int lastSelected)
	{
		if (cachedMessageData != null)
		{
			if (cachedMessageData.uid == lastSelected || lastSelected == -1)
			{
				SetMessage(cachedMessageData);
			}
			else
			{
				SetMessage(null);
			}
		}
	}

	/// <summary>
	/// Link text carries an object UID. A known UID opens that object's window, an unknown UID is
	/// ignored, and text that does not parse is logged.
	/// </summary>
	public void LinkCallback(string linkInfo)
	{
		try 
		{
			int uid = int.Parse(linkInfo);
			ObjectData oData = ModelThread.model.GetObjectByUID(uid);
			if (oData != null)
			{
				Backbone.instance.gameUI.windowManager.OpenWindow(oData);
			}
		}
		catch (Exception)
		{
			Debug.LogException(new Exception("Could not parse string " + linkInfo + " into a UID!"));
		}
	}

	private void LoadRawImage(string imageName, RawImageWrapper raw)
	{
		// The name is mapped to a file through mapImages. The element stays transparent until the
		// texture arrives, then fades to full alpha over 0.2 s.
		imageName = Backbone.instance.store.mapImages[imageName];
		raw.canvasGroup.alpha = 0f;
		StartCoroutine(Utility.GetTextureFromDisc(imageName, tex =>
		{
			raw.Texture(tex, 0f);
			Go.to(raw.canvasGroup, 0.2f, new GoTweenConfig()
				.floatProp("alpha", 1f)
				.setEaseType(GoEaseType.QuadInOut));
		}));
	}
}
