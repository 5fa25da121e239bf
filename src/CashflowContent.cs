/*
 * Shows a striped table of daily cashflow: one pooled text row per label, each holding the label
 * and one indented cell per day of money history. CreateUI builds the rows and the skipRows set.
 * UpdateValues later reads history on the model thread and, only when it has changed, fills each
 * row on the render thread through GenerateRowText and GetRowData. Both loops map a label index i
 * to row i minus the labels skipped so far.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class CashflowContent : LayoutPanel {

	const float FirstIndent = 54f;
	const float NextIndent = 24f;

	/// <summary>
	/// Row labels by index. GetRowData switches on the same indices, so reordering this array
	/// changes which figure each row shows. Index 7 is dropped when the DLC is absent.
	/// </summary>
	static string[] rowStrings = new string[]{"cashflowHeading0","cashflowHeading1","cashflowHeading2","cashflowHeading3","cashflowHeading4","cashflowHeading5","cashflowHeading6","cashflowEquipmentParts","cashflowHeading0","cashflowHeading8","cashflowHeading9","cashflowLivestock","cashflowHeading10","cashflowHeading0","cashflowHeading11"};
	ObjectPoolContainer rowPool;
	List<TextWrapperPanel> rows = new List<TextWrapperPanel>();
	HashSet<int> skipRows;

	Color positiveColor = Utility.ColorFromHex(0xA2FF26FF);
	Color negativeColor = Utility.ColorFromHex(0xFF3333FF);

	public override void CreateUI(){
		base.CreateUI();
		Add(out rowPool).SetCreateMethod(CreateRow).Finish();

		Vertical().DisableChildForceExpandHeight().Height(614);

		skipRows = new HashSet<int>();
		if(!ModelThread.model.IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy))
			skipRows.Add(7);

		// Skipping a label advances i past it, so fewer rows are created than there are labels,
		// and each row sits at i minus skipCount.
		int skipCount = 0;
		for(int i=0;i<rowStrings.Length;i++){
			if(skipRows.Contains(i)){
				skipCount++;
				i++;
			}
			TextWrapperPanel newRow = rowPool.GetInstance<TextWrapperPanel>();
			rows.Add(newRow);
			newRow.rectTransform.SetParent(rectTransform, false);
			// Stripes alternate so the last row always has its image on. With 15 visible rows,
			// rows 0, 2, ..., 14 are lit; with 14, rows 1, 3, ..., 13 are lit.
			if(((i-skipCount)%2!=0) ^ (rowStrings.Length - skipRows.Count)%2==0){
				newRow.image.enabled = false;
			}
			else{
				newRow.image.enabled = true;
			}
		}
	}

	public override void Style(){
		OpenStyle(StyleSheet.StaffContentBackground);
		base.Style();
		CloseStyle();
	}

	/// <summary>
	/// Pool factory for rows. The three styles opened here are closed again before returning.
	/// </summary>
	UIObject CreateRow(){
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.DaySummaryTableHighlight);
		OpenStyle(StyleSheet.CashflowText);

		TextWrapperPanel row;
		Add(out row)
			.Alignment(TMPro.TextAlignmentOptions.MidlineLeft)
			.Margin(20,0,0,0)
			.Height(33)
			.Finish();
		CloseStyle();
		CloseStyle();
		CloseStyle();
		return row;
	}

	internal void UpdateValues()
	{
		// History is read on the model thread and handed to the render thread. Nothing is redrawn
		// when IsMoneyHistoryChanged reports no change.
		ModelThread.Do(()=>{
			if(ModelThread.model.playerData.resources.IsMoneyHistoryChanged()){
				System.Collections.Generic.List<AutoPrimitiveDictionary<ResourceData.MoneyType,int>> allHistories = ModelThread.model.playerData.resources.GetMoneyHistory();
				int firstDay = ModelThread.model.playerData.resources.GetFirstDayOfHistory();


				RenderThread.Do(()=>{
					int skipCount = 0;
					for(int i=0;i<rowStrings.Length;i++){
						if(skipRows.Contains(i)){
							skipCount++;
							i++;
						}
						rows[i-skipCount].Text(GenerateRowText(i, allHistories, firstDay));
					}
				});
			}
		});
	}

	private string GenerateRowText(int i, System.Collections.Generic.List<AutoPrimitiveDictionary<ResourceData.MoneyType, int>> allHistories, int firstDay)
	{
		string rowString;
		// Row 1 is relabelled when entry is free and a daily grant is paid. Its figure sums
		// tickets and grant either way.
		if(i==1 && ModelThread.model.gameParameters.noEntrancePrice && ModelThread.model.gameParameters.dailyGrant>0){
			rowString = "cashflowDailyGrant";
		}
		else{
			rowString = rowStrings[i];
		}
		string newRow = SS.Get(rowString);
		float indent = FirstIndent;

		// Each day gets its own indent column, 24em apart and starting at 54em. Three days land at
		// 54, 78 and 102em, labelled firstDay, firstDay+1 and firstDay+2.
		for(int d=0;d<allHistories.Count;d++){
			newRow+=GetIndent(indent, GetRowData(i,allHistories[d],firstDay+d));
			indent+=NextIndent;
		}
		return newRow;
	}

	string GetIndent(float indent, string data)
	{
		return ExtensionMethods.Insert("<indent={0}em>{1}</indent>",indent,data);
	}

	/// <summary>
	/// Indices with no case below (4, 8, 10 and 13) get empty cells, so those rows show only their
	/// label.
	/// </summary>
	string GetRowData(int i, AutoPrimitiveDictionary<ResourceData.MoneyType, int> dayHistory, int day)
	{
		if(i==0){// Day X
			return SS.Get("dayX",day);
		}
		else if(i==1){// Entrance tickets
			return GetMoneyString(dayHistory[ResourceData.MoneyType.EntranceTickets] + dayHistory[ResourceData.MoneyType.DailyGrant]);
		}
		else if(i==2){// Food and Beverage
			return GetMoneyString(dayHistory[ResourceData.MoneyType.FoodAndDrinkSales] + dayHistory[ResourceData.MoneyType.FoodAndDrinkCosts]);
		}
		else if(i==3){// Gift Shops
			return GetMoneyString(dayHistory[ResourceData.MoneyType.GiftShopSales] + dayHistory[ResourceData.MoneyType.GiftShopCosts]);
		}
		else if(i==5){// Staff wages
			return GetMoneyString(dayHistory[ResourceData.MoneyType.StaffSalaries]);
		}
		else if(i==6){// Animal feed
			return GetMoneyString(dayHistory[ResourceData.MoneyType.AnimalFood]);
		}
		else if(i==7){// Equipment parts
			return GetMoneyString(dayHistory[ResourceData.MoneyType.EquipmentParts]);
		}
		else if(i==9){// Revenue
			return GetMoneyString(GetRevenue(dayHistory) + GetExpenses(dayHistory));
		}
		else if(i==11){//Livestock
			return GetMoneyString(dayHistory[ResourceData.MoneyType.Livestock]);
		}
		else if(i==12){// Building
			return GetMoneyString(dayHistory[ResourceData.MoneyType.Building]);
		}
		else if(i==14){// P/L for day
			// The day total adds Building and Livestock on top of the row 9 sum.
			return GetMoneyString(GetRevenue(dayHistory) + GetExpenses(dayHistory) + dayHistory[ResourceData.MoneyType.Building] + dayHistory[ResourceData.MoneyType.Livestock]);
		}
		return string.Empty;
	}

	/// <summary>
	/// A zero figure prints nothing. Any other value is coloured with positiveColor when above zero
	/// and negativeColor when below.
	/// </summary>
	string GetMoneyString(int i){
		if(i==0)
			return string.Empty;
		return Utility.GetMoneyString(i, 0.8f).ColoriseText(i>=0?positiveColor:negativeColor);
	}

	int GetExpenses(AutoPrimitiveDictionary<ResourceData.MoneyType, int> dayHistory)
	{
		return dayHistory[ResourceData.MoneyType.StaffSalaries] + dayHistory[ResourceData.MoneyType.AnimalFood] + dayHistory[ResourceData.MoneyType.EquipmentParts] + dayHistory[ResourceData.MoneyType.FoodAndDrinkCosts] + dayHistory[ResourceData.MoneyType.GiftShopCosts];
	}

	int GetRevenue(AutoPrimitiveDictionary<ResourceData.MoneyType, int> dayHistory)
	{
		return dayHistory[ResourceData.MoneyType.EntranceTickets] + dayHistory[ResourceData.MoneyType.FoodAndDrinkSales] + dayHistory[ResourceData.MoneyType.GiftShopSales] + dayHistory[ResourceData.MoneyType.DailyGrant];
	}

	internal void PostDismiss()
	{
	}
}
