/*
 * Shows the message log as clickable rows that are pooled and reused by position.
 * UpdateValuesModelThread builds row data from the log manager on the model thread and marks the
 * selected message. Only if that data differs from the last build does it resize and refill the
 * rows on the render thread. Clicking a row stores its UID in lastSelected and shows that message
 * in the message window's area.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageList : UIObject
{
	ObjectPoolContainer logRowPool;
	Layout table;

	List<LogRow> currentLogRows;
	ScrollViewWrapperPanel scrollView;

	/// <summary>
	/// Row data from the last rebuild; null forces the next update to redraw.
	/// </summary>
	List<LogRow.Data> lastData;

	ColorBlock noBackground;
	ColorBlock withBackground;
	ColorBlock selectedBackground;
	/// <summary>
	/// UID of the selected message, or 0 when none is selected.
	/// </summary>
	public int lastSelected = 0;

	/// <summary>
	/// When true, messages that report IsTidyable(false) are left out of the list.
	/// </summary>
	public bool importantMessagesOnly = true;

	public override void CreateUI()
	{
		Add(out logRowPool).SetCreateMethod(CreateLogRow).Finish();
		currentLogRows = new List<LogRow>();

		OpenStyle(StyleSheet.MessageListBackground)
		.Add(out scrollView)
			.AddScrollBar(18f)
			.Anchor(0f, 1f, 0f, 1f)
			.Finish()
		.CloseStyle();

		Add(out table)
			.Vertical()
			.Spacing(1)
			.Anchor(UIAnchor.StretchHorizontal)
			.Finish();

		scrollView.SetScrollableArea(table.rectTransform);
		table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;
		table.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
	}

	/// <summary>
	/// Builds three row tints from the same button colours. New rows use them unchanged, other rows
	/// lower the normal colour to 0.13 alpha, and the selected row uses 0.75 alpha.
	/// </summary>
	public override void Style()
	{
		OpenStyle(StyleSheet.MessageListRow);
		withBackground = style.buttonColorBlock;
		CloseStyle();

		noBackground = withBackground;
		noBackground.normalColor = noBackground.normalColor.SetAlpha(0.13f);
		selectedBackground = withBackground;
		selectedBackground.normalColor = noBackground.normalColor.SetAlpha(0.75f);
	}

	LogRow CreateLogRow()
	{
		LogRow lr;
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.MessageListRow);
		table.Add(out lr)
		.Finish();
		// The row's id string holds the message UID written in UpdateValuesModelThread.
		lr.OnClick(() => { lastSelected = int.Parse(lr.id); OpenMessage(lr); });
		CloseStyle();
		CloseStyle();
		return lr;
	}

	public void UpdateValuesModelThread()
	{
		List<LogRow.Data> data = GetMessages();

		bool lastSelecedFound = false;
		foreach (LogRow.Data d in data)
		{
			if (d.messageUID == lastSelected)
			{
				d.isCurrent = true;
				lastSelecedFound = true;
			}
		}
		// The selection resets to 0 only when the message no longer exists in the log, not when it
		// is merely filtered out.
		if (!lastSelecedFound && !ModelThread.model.playerData.logManager.IsMessageExists(lastSelected))
		{
			lastSelected = 0;
		}

		// ContentEquals skips the rebuild when nothing changed. lastData is replaced before the
		// render-thread work runs.
		if (lastData == null || !data.ContentEquals(lastData))
		{
			lastData = data;
			RenderThread.Do(() =>
			{
				gameObject.SetActive(true);

				//remove rows if there are too many
		        while (currentLogRows.Count > data.Count)
		        {
		        	LogRow lr = currentLogRows[currentLogRows.Count-1];
					lr.PostDismiss();
                    lr.delete.gameObject.SetActive(false);
		        	logRowPool.ReturnToPool(lr);
		        	currentLogRows.RemoveAt(currentLogRows.Count-1);
		        }

		        LogRow logRow;
		        // iterate through each item, creating boxes if we need to
		        int read = 0;
		        // Data is walked from its end, so the log's last message fills the first row. Rows
		        // are reused by position, and extra rows come from the pool with their delete
		        // control hidden.
		        for (int i = data.Count-1; i >= 0; i--)
		        {
		        	if (currentLogRows.Count > read)
		        	{
		        		logRow = currentLogRows[read];
		        	}
		        	else
		        	{
						logRow = logRowPool.GetInstance<LogRow>();
						currentLogRows.Add(logRow);
						logRow.rectTransform.SetParent(table.rectTransform);
						logRow.delete.gameObject.SetActive(false);
		        	}
		            LogRow.Data d = data[i];
					// The selected tint takes precedence over the new tint.
					if (d.isCurrent)
					{
						logRow.SetColorBlock(selectedBackground);
					}
					else if (d.isNew)
					{
						logRow.SetColorBlock(withBackground);
					}
					else
					{
						logRow.SetColorBlock(noBackground);
					}
		            logRow.SetData(d);
					logRow.id = d.messageUID.ToString();
	         		read++;
		        }
			});
		}
	}

    public void AnimateDeleteMessage(int mUID, bool refresh)
    {
		// Only the first row that matches the UID is animated.
		foreach (LogRow lr in currentLogRows)
		{
            if (lr.IsMessage(mUID))
			{
                lr.AnimateDelete(refresh);
				return;
			}
		}
    }

    internal void AnimateDeleteAllMessagesOfType(string type)
    {
        foreach (LogRow lr in currentLogRows)
        {
            lr.AnimateDeleteIfType(type);
        }
    }

    List<LogRow.Data> GetMessages()
    {
		List<MessageData> messages = ModelThread.model.playerData.logManager.GetMessages();
        List<LogRow.Data> list = new List<LogRow.Data>();
		foreach (MessageData md in messages)
		{
            if (!importantMessagesOnly || !md.IsTidyable(false))
            {
                if (md.inserts != null)
                {
                    list.Add(new LogRow.Data(SS.Get(md.id + ".title", md.inserts.SSAll().ToArray()), md.uid, true, null, 0, md.GetIcon(), md.IsHighlighted()));
                }
                else
                {
                    list.Add(new LogRow.Data(SS.Get(md.id + ".title"), md.uid, true, null, 0, md.GetIcon(), md.IsHighlighted()));
                }
            }
		}
        return list;
    }

    /// <summary>
    /// Shows the message right away. Then, on the model thread, it refreshes the rows so the new
    /// selection is tinted and recounts new messages, since SetMessage has cleared this message's
    /// new flag.
    /// </summary>
    void OpenMessage(LogRow logRow)
    {
        if (ModelThread.model == null)
        {
            return;
        }

		Backbone.instance.gameUI.messageWindow.messageArea.SetMessage(ModelThread.model.playerData.logManager.GetMessage(int.Parse(logRow.id)));

        ModelThread.Do(() =>
        {
        	UpdateValuesModelThread();
			ModelThread.model.playerData.logManager.RefreshNewMessageCountModel();
		});
    }

    /// <summary>
    /// Clearing the cache makes the next update redraw every row.
    /// </summary>
    public void OnDismiss()
    {
    	lastData = null;
    }

    static Color posColor = Utility.ColorFromHex(0x8FD67CFF);
    static Color negColor = Utility.ColorFromHex(0xD3644EFF);
    /// <summary>
    /// Picks a colour by sign: negColor below zero, posColor above zero, white at zero.
    /// </summary>
    static Color Col(int value)
    {
        if (value < 0)
        {
          return negColor;
        }
        else if (value > 0)
        {
          return posColor;
        }
        else
        {
          return Color.white;
        }
    }
}
