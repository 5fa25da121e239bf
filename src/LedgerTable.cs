/*
 * Shows a scrolling ledger of tanks or animals and refreshes it one object per frame. The model
 * thread turns the next object of a filtered, sorted list into row data, and the render thread
 * writes that data into pooled rows. objectIndex walks filterList and rowIndex walks rows. When
 * objectIndex passes the end, the list is rebuilt, surplus rows are pooled and both indices
 * restart, so rows are overwritten in place. A tab or filter change instead empties the table and
 * starts over.
 */
using System.Linq;
using UnityEngine;

public class LedgerTable : ScrollViewWrapperPanel
{

	public const float RowHeight = 40f;

	private const int FilterPeriod = 30;

	/// <summary>
	/// Tank-tab animals per row before GetDatas opens another row.
	/// </summary>
	public const int NumberOfItemsPerRow = 8;

	/// <summary>
	/// Cap on stickers for one animal; GetDatas never opens a second sticker row, so any stickers
	/// past this are dropped.
	/// </summary>
	public const int NumberOfStickersPerRow = 6;

	private ObjectPoolContainer rowPool;

	private OnceLayout table;

	private int tab;

	private int filter;

	private int objectIndex;

	private int rowIndex;

	/// <summary>
	/// Rows in display order, changed only inside RenderThread.Do delegates, like rowIndex, the
	/// next row to overwrite.
	/// </summary>
	private System.Collections.Generic.List<LedgerRow> rows = new System.Collections.Generic.List<LedgerRow>();

	private System.Collections.Generic.List<ObjectData> filterList = new System.Collections.Generic.List<ObjectData>();

	private int rowsPerTick = 1;

	public override void CreateUI()
	{
		base.CreateUI();
		OpenStyle(StyleSheet.LedgerTable);
		AddScrollBar(8f).Anchor(0f, 1f, 0f, 1f).Finish();
		Add<OnceLayout>(out table).Anchor(UIAnchor.TopLeft, middleOfRect: false)
			.Finish();
		SetScrollableArea(table.rectTransform);
		Add<ObjectPoolContainer>(out rowPool).SetCreateMethod(CreateRow).Finish();
		CloseStyle();
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.LedgerTable);
		base.Style();
		CloseStyle();
	}

	/// <summary>
	/// Queues the next object's refresh on the model thread, then runs each existing row's
	/// per-frame update here.
	/// </summary>
	private void Update()
	{
		ModelThread.Do(delegate
		{
			for (int i = 0; i < rowsPerTick; i++)
			{
				UpdateAnObject();
			}
		});
		foreach (LedgerRow row in rows)
		{
			row.ManualUpdate();
		}
	}

	/// <summary>
	/// Tab and filter are written on the model thread, where MatchesFilter, OrderBy and GetDatas
	/// read them; a full refilter that clears the table is then queued.
	/// </summary>
	internal void SetTab(int t)
	{
		ModelThread.Do(delegate
		{
			tab = t;
		});
		DoFilterAfterButtonClicked();
	}

	internal void SetFilter(int f)
	{
		ModelThread.Do(delegate
		{
			filter = f;
		});
		DoFilterAfterButtonClicked();
	}

	/// <summary>
	/// At the end of filterList, rebuilds the list without clearing the table and trims leftover
	/// rows. For an object still in the world, builds its row data here and lets the render thread
	/// fill rows from rowIndex onward. For an object that has left the world, rebuilds the list and
	/// restarts from the top.
	/// </summary>
	private void UpdateAnObject()
	{
		if (objectIndex >= filterList.Count)
		{
			DoFilterModelThread(clearTable: false, startAtBeg: false);
			RenderThread.Do(delegate
			{
				// Rows past rowIndex held objects not reached this pass; with 12 rows and 9
				// written, the last 3 go back to the pool.
				while (rows.Count > rowIndex)
				{
					rowPool.ReturnToPool(rows[rows.Count - 1]);
					rows.RemoveAt(rows.Count - 1);
					// Must match the height used when a row is added in GetRowAddIfReq, or the table
					// height drifts from the row count.
					table.ReduceHeight(RowHeight);
				}
				rowIndex = 0;
			});
			objectIndex = 0;
			return;
		}
		ObjectData o = filterList[objectIndex];
		if (o.inGameWorld)
		{
			var datas = GetDatas(o);
			RenderThread.Do(delegate
			{
				LedgerRow ledgerRow = null;
				foreach (LedgerRow.Data item in datas)
				{
					ledgerRow = GetRowAddIfReq();
					ledgerRow.SetData(item);
					rowIndex++;
				}
				if (ledgerRow != null)
				{
					// The last row written for this object gets the divider that separates it from
					// the next object.
					ledgerRow.ShowDivider(b: true);
				}
			});
			objectIndex++;
		}
		else
		{
			DoFilterModelThread(clearTable: false, startAtBeg: true);
		}
	}

	/// <summary>
	/// Tank tab: the hosted animals, narrowed by the Problems or Breeding filter, packed 8 to a
	/// row, so 19 animals give rows of 8, 8 and 3. Animal tab: sorted stickers in one row. Only the
	/// first row carries the portrait, the name and, for an animal, its host's name and uid. The
	/// list always has at least one row.
	/// </summary>
	private System.Collections.Generic.List<LedgerRow.Data> GetDatas(ObjectData o)
	{
		System.Collections.Generic.IEnumerable<ObjectButton.Data> objectDatas = null;
		System.Collections.Generic.IEnumerable<StickerData> stickerDatas = null;
		if (tab == 0)
		{
			if (filter == 1)
			{
				objectDatas = o.hosting.GetObjectsHostedOnMe().Where(child => child.animal != null && ChildQualifiesAsProblem(child)).Select(child => new ObjectButton.Data(child));
			} else if (filter == 2)
			{
				objectDatas = o.hosting.GetObjectsHostedOnMe().Where(child => child.animal != null && ChildQualifiesAsBreeding(child)).Select(child => new ObjectButton.Data(child));
			} else
			{
				objectDatas = o.hosting.GetObjectsHostedOnMe().Where(child => child.animal != null).Select(child => new ObjectButton.Data(child));
			}
		}
		else
		{
			if (filter == 1)
			{
				stickerDatas = GetProblemStickers(o).OrderBy(s => s.order);
			}
			else if (filter == 2) {
				stickerDatas = GetBreedingStickers(o).OrderBy(s => s.order);
			}
			else
			{
				stickerDatas = GetAllStickers(o).OrderBy(s => s.order);
			}
		}
		bool flag = true;
		System.Collections.Generic.List<LedgerRow.Data> list = new System.Collections.Generic.List<LedgerRow.Data>();
		LedgerRow.Data data = null;
		if (objectDatas != null)
		{
			foreach (ObjectButton.Data item in objectDatas)
			{
				// A row opens on the first item and whenever the current one is full; flag limits
				// the header fields to that first row.
				if (data == null || data.contents.Count >= NumberOfItemsPerRow)
				{
					data = new LedgerRow.Data();
					list.Add(data);
					data.contents = new System.Collections.Generic.List<ObjectButton.Data>();
					if (flag)
					{
						data.mainPortrait = new ObjectButton.Data(o);
						data.name = o.name;
						if (o.animal != null)
						{
							data.tankName = o.hosting.hostObject.name;
							data.tankUID = o.hosting.hostObject.uid;
						}
						flag = false;
					}
				}
				data.contents.Add(item);
			}
		}
		if (stickerDatas != null)
		{
			foreach (StickerData item2 in stickerDatas)
			{
				if (data == null)
				{
					data = new LedgerRow.Data();
					list.Add(data);
					data.stickers = new System.Collections.Generic.List<StickerData>();
					if (flag)
					{
						data.mainPortrait = new ObjectButton.Data(o);
						data.name = o.name;
						if (o.animal != null)
						{
							data.tankName = o.hosting.hostObject.name;
							data.tankUID = o.hosting.hostObject.uid;
						}
						flag = false;
					}
				}
				data.stickers.Add(item2);
				if (data.stickers.Count >= NumberOfStickersPerRow)
				{
					break;
				}
			}
		}
		// With no items or stickers, one header-only row keeps the object listed.
		if (data == null)
		{
			data = new LedgerRow.Data();
			list.Add(data);
			data.mainPortrait = new ObjectButton.Data(o);
			data.name = o.name;
			if (o.animal != null)
			{
				data.tankName = o.hosting.hostObject.name;
				data.tankUID = o.hosting.hostObject.uid;
			}
		}
		return list;
	}

	/// <summary>
	/// A growth sticker (order -10) while growthTime is positive, then a sticker for every care
	/// requirement with a nonzero bonus.
	/// </summary>
	private System.Collections.Generic.IEnumerable<StickerData> GetProblemStickers(ObjectData o)
	{
		AnimalStats stats = o.animal.GetAnimalStats();
		if (o.animal.stage.growthTime > 0)
		{
			yield return o.animal.GetGrowthSticker().SetOrder(-10);
		}
		foreach (var act in stats.GetEnumerableCareRequirements().Where((AnimalStats.CareRequirement req) => req.GetBonus(o) != 0f).Select((AnimalStats.CareRequirement req) => req.GetSticker(o, o.GetSpec(), stats.GetBasicPoints())))
		{
			yield return act;
		}
	}

	/// <summary>
	/// With a baby requirement: baby (-10), numberOfBabies (-9), then the other nonzero
	/// requirements. Otherwise: breeder (-10), plus hybridiser (-9) and nonzero requirements only
	/// if a hybridiser exists. Growth (-8) follows in both cases.
	/// </summary>
	private System.Collections.Generic.IEnumerable<StickerData> GetBreedingStickers(ObjectData o)
	{
		AnimalStats stats = o.animal.GetAnimalStats();
		if (stats.baby != null)
		{
			yield return stats.baby.GetSticker(o, o.GetSpec(), stats.GetBasicPoints()).SetOrder(-10);
			yield return stats.numberOfBabies.GetSticker(o, o.GetSpec(), stats.GetBasicPoints()).SetOrder(-9);
			foreach (var act in stats.GetEnumerableCareRequirements().Where((AnimalStats.CareRequirement req) => req != stats.baby && req.GetBonus(o) != 0f).Select((AnimalStats.CareRequirement req) => req.GetSticker(o, o.GetSpec(), stats.GetBasicPoints())))
			{
				yield return act;
			}
		}
		else
		{
			yield return stats.breeder.GetSticker(o, o.GetSpec(), stats.GetBasicPoints()).SetOrder(-10);
			if (stats.hybridiser != null)
			{
				yield return stats.hybridiser.GetSticker(o, o.GetSpec(), stats.GetBasicPoints()).SetOrder(-9);
				foreach (var act in stats.GetEnumerableCareRequirements().Where((AnimalStats.CareRequirement req) => req.GetBonus(o) != 0f).Select((AnimalStats.CareRequirement req) => req.GetSticker(o, o.GetSpec(), stats.GetBasicPoints())))
				{
					yield return act;
				}
			}
		}
		if (o.animal.stage.growthTime > 0)
		{
			yield return o.animal.GetGrowthSticker().SetOrder(-8);
		}
	}

	/// <summary>
	/// Lists only requirements with a negative bonus, excluding eats and baby, which get fixed
	/// orders: eats -10, growth -9, and baby -8 only while health is below its survival rate.
	/// </summary>
	private System.Collections.Generic.IEnumerable<StickerData> GetAllStickers(ObjectData o)
	{
		AnimalStats stats = o.animal.GetAnimalStats();
		foreach (var act in stats.GetEnumerableCareRequirements().Where((AnimalStats.CareRequirement req) => req != stats.eats && req != stats.baby && req.GetBonus(o) < 0f).Select((AnimalStats.CareRequirement req) => req.GetSticker(o, o.GetSpec(), stats.GetBasicPoints())))
		{
			yield return act;
		}
		if (stats.eats != null)
		{
			yield return stats.eats.GetSticker(o, o.GetSpec(), stats.GetBasicPoints()).SetOrder(-10);
		}
		if (o.animal.stage.growthTime > 0)
		{
			yield return o.animal.GetGrowthSticker().SetOrder(-9);
		}
		if (stats.baby != null && o.animal.GetPercentageHealth() < stats.baby.GetDailySurvivalRate())
		{
			yield return stats.baby.GetSticker(o, o.GetSpec(), stats.GetBasicPoints()).SetOrder(-8);
		}
		if (stats.numberOfBabies != null)
		{
			// Order 500 sorts this sticker after the other fixed-order ones.
			yield return stats.numberOfBabies.GetSticker(o, o.GetSpec(), stats.GetBasicPoints()).SetOrder(500);
		}
	}

	/// <summary>
	/// Adds one pooled row to the layout when rowIndex equals rows.Count; the loop body always
	/// returns, so at most one row is added per call.
	/// </summary>
	private LedgerRow GetRowAddIfReq()
	{
		while (rows.Count <= rowIndex)
		{
			LedgerRow instance = rowPool.GetInstance<LedgerRow>();
			table.AddUIObject(instance, RowHeight, moveTransform: false, setParent: false);
			rows.Add(instance);
			// 3.3% of the taller of the content and the viewport, rounded and capped; a table 1200
			// high gives 40.
			SetScrollSpeed(Mathf.Min(Mathf.RoundToInt(Mathf.Max(table.rectTransform.rect.size.y, rectTransform.rect.size.y) * 0.033f), Parameters.values.maxLedgerScrollSpeed));
			return instance;
		}
		return rows[rowIndex];
	}

	private LedgerRow CreateRow()
	{
		OpenStyle(StyleSheet.GameUI);
		table.Add<LedgerRow>(out var element).Height(20f, extend: false).Finish();
		CloseStyle();
		return element;
	}

	private void DoFilterAfterButtonClicked()
	{
		ModelThread.Do(delegate
		{
			DoFilterModelThread();
		});
	}

	/// <summary>
	/// Rebuilds filterList from the objects in CycleObjects that pass MatchesFilter, sorted by
	/// OrderBy. clearTable pools every row and resets the layout. Otherwise the rows stay, and
	/// startAtBeg restarts at the first object and the first row.
	/// </summary>
	private void DoFilterModelThread(bool clearTable = true, bool startAtBeg = true)
	{
		filterList.Clear();
		filterList = ModelThread.model.CycleObjects().Where(o => MatchesFilter(o)).OrderBy(o => OrderBy(o)).ToList();
		if (clearTable)
		{
			rowsPerTick = 1;
			objectIndex = 0;
			RenderThread.Do(delegate
			{
				rowPool.ReturnAllToPool();
				table.ResetLayout();
				rows.Clear();
				rowIndex = 0;
			});
			return;
		}
		rowsPerTick = 1;
		if (startAtBeg)
		{
			objectIndex = 0;
			RenderThread.Do(delegate
			{
				rowIndex = 0;
			});
		}
	}

	/// <summary>
	/// The tank tab admits objects with a tank, which under Problems or Breeding must host at least
	/// one qualifying child. The animal tab admits animals, and Breeding requires a baby or breeder
	/// requirement.
	/// </summary>
	private bool MatchesFilter(ObjectData o)
	{
		if (!o.inGameWorld)
		{
			return false;
		}
		if (tab == 0 && o.tank != null)
		{
			if (filter == 1)
			{
				return o.hosting.GetObjectsHostedOnMe().FirstOrDefault(child => ChildQualifiesAsProblem(child)) != null;
			}
			if (filter == 2)
			{
				return o.hosting.GetObjectsHostedOnMe().FirstOrDefault(child => ChildQualifiesAsBreeding(child)) != null;
			}
			return true;
		}
		else if (tab == 1 && o.animal != null)
		{
			if (filter == 1)
			{
				return ChildQualifiesAsProblem(o);
			}

			if (filter == 2)
			{
				AnimalStats stats = o.animal.GetAnimalStats();
				return stats.baby != null || stats.breeder != null;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// An animal with a baby requirement is a problem when its health percentage is below the
	/// baby's daily survival rate. Any other animal is a problem when its health is under 100 or it
	/// wants to grow but can't.
	/// </summary>
	private bool ChildQualifiesAsProblem(ObjectData child)
	{
		if (child.animal == null) { return false; }
		AnimalStats stats = child.animal.GetAnimalStats();
		if (stats.baby != null) { return child.animal.GetPercentageHealth() < stats.baby.GetDailySurvivalRate(); }
		if (stats.breeder != null) { return child.animal.GetIntHealth() < 100 || child.animal.WantsToGrowButCant(); }
		return child.animal.GetIntHealth() < 100 || child.animal.WantsToGrowButCant();
	}

	private bool ChildQualifiesAsBreeding(ObjectData child)
	{
		if (child.animal == null) { return false; }
		AnimalStats stats = child.animal.GetAnimalStats();
		return stats.baby != null || stats.breeder != null;
	}

	/// <summary>
	/// Scales the primary key so that a step of 1 in it outweighs any name order below 26^21.
	/// </summary>
	private static double FirstOrder = System.Math.Pow(26, 21);
	/// <summary>
	/// The All filter sorts by name order alone; the others sort by primary * FirstOrder + name
	/// order. The primary key is health for Problems and GenerateBreedingOrder for Breeding, taking
	/// the minimum over a tank's animals. Healths 40 and 75 put the animal with health 40 first.
	/// </summary>
	private double OrderBy(ObjectData o)
	{
		if (tab == 0)
		{
			if (filter == 1)
			{
				// First() has an element because MatchesFilter already required a qualifying
				// animal child.
				return o.hosting.GetObjectsHostedOnMe().Where(child => child.animal != null).Select(child => (double)child.animal.GetIntHealth()).OrderBy(h => h).First()
					* FirstOrder + o.nameOrder;
			}
			if (filter == 2)
			{
				return o.hosting.GetObjectsHostedOnMe().Where(child => child.animal != null).Select(child => GenerateBreedingOrder(child)).OrderBy(b => b).First()
					* FirstOrder + o.nameOrder;
			}
			return o.nameOrder;
		}
		else
		{
			if (filter == 1)
			{
				return o.animal.GetIntHealth() * FirstOrder + o.nameSpecOrder;
			}
			if (filter == 2)
			{
				return GenerateBreedingOrder(o) * FirstOrder
					+ o.nameSpecOrder;
			}
			return o.nameSpecOrder;

		}
	}

	/// <summary>
	/// 0 for an animal with a baby requirement and 1 otherwise, so those animals sort first.
	/// </summary>
	private double GenerateBreedingOrder(ObjectData child)
	{
		if (child.animal.GetAnimalStats().baby != null)
		{
			return 0;
		}
		return 1;
	}
}
