/*
 * Shows the save menu or the load menu as a scrolling column of pooled SaveItem entries under a
 * title. SetForSave and SetForLoad set the title, choose a file-name filter, and pass
 * DisplaySaveGames a callback that puts each entry into its mode. DisplaySaveGames loads save
 * models on a thread pool and adds one entry per model as results arrive. Dismiss stops that
 * loading and returns every entry to the pool.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using System.Runtime.CompilerServices;

public class SaveLoadTab : LayoutPanel
{
    public override void CreateUI()
    {
        base.CreateUI();
        Vertical();
        // The panel is offset 373 units from the left edge.
        Offset(373, 0f, 0f, 0f).Anchor(UIAnchor.UpperLeft);
        Add(out saveItemPool).SetCreateMethod(CreateSaveItem).Finish();
        this.currentSaveItems = new List<SaveItem>();
        Add(out scrollView).AddScrollBar().Anchor(UIAnchor.UpperLeft).Finish();
        Add(out table).Vertical().ScaledSpacing(20).Padding(20f, 38f, 20f, 20f).Anchor(UIAnchor.UpperCenter).Finish();
        scrollView.SetScrollableArea(table.rectTransform);
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;

        OpenStyle(StyleSheet.SaveLoadTitle);
        table.Add(out title).Alignment(TMPro.TextAlignmentOptions.Midline).Height(66f, false).Finish();
        // The second heading is used only in save mode, where it labels the existing saves below
        // the new-save slot.
        table.Add(out title2).Text(SS.Get("overwrite")).Alignment(TMPro.TextAlignmentOptions.Midline).Height(66f, false).Finish();
        CloseStyle();
        title2.gameObject.SetActive(false);
    }

    /// <summary>
    /// Entries are styled with the game UI and save item styles and created directly inside the
    /// table.
    /// </summary>
    private SaveItem CreateSaveItem()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.SaveItem);
        SaveItem result;
        table.Add(out result).Finish();
        CloseStyle();
        CloseStyle();
        return result;
    }

    public override void Style()
    {
        base.Style();
    }

    public void DisplaySaveGames(Predicate<string> predicate, bool fromGameData, Action<SaveItem> callOnItem)
    {
        StartCoroutine(DisplaySaveGamesCo(predicate, fromGameData, callOnItem));
    }

    private IEnumerator DisplaySaveGamesCo(Predicate<string> predicate,  bool fromGameData, Action<SaveItem> callOnItem)
    {
        // Waits one frame before starting.
        yield return null;
        
        JobSet<Model> loadSet = Model.GetSavesJobSet(predicate, fromGameData);
        // The jobs run in their own coroutine, so this loop can consume results while later saves
        // are still loading.
        StartCoroutine(loadSet.DoJobsOnThreadPoolSlow(5));
                
        while(loadSet.HasResults())
        {
            yield return loadSet.WaitUntilNextResult();
            Model model = loadSet.GetNextResult();
            // A null result adds no entry, but the scroll speed is still recomputed.
            if (model != null)
            {
                SaveItem newSave = saveItemPool.GetInstance<SaveItem>();

                // Hide this object so that can can wait for the thumb to be loaded
                // before we reveal it.
                newSave.gameObject.SetActive(false);
                newSave.Refresh();

                newSave.rectTransform.SetParent(table.rectTransform);
                currentSaveItems.Add(newSave);
                newSave.SetModel(model);
                // The thumbnail coroutine is started on this tab because the entry is inactive at
                // this point.
                newSave.SetThumb(Model.GetThumbName(model.saveName, fromGameData), this);
                callOnItem(newSave);
            }
            // The scroll speed is 3.3% of the taller of the table and the viewport, rounded and
            // capped. For example, a 3000-unit table gives 99 unless the cap is lower.
            scrollView.SetScrollSpeed(Mathf.Min(Mathf.RoundToInt(Mathf.Max(table.rectTransform.rect.size.y, scrollView.rectTransform.rect.size.y) * 0.033f), Parameters.values.maxSaveMenuScrollSpeed));
        }
    }

    public const string Autosave = "autosave";
    public const string AutosaveDotSav = "autosave.sav";
    public const string AutosaveNewDotSav = "autosave_new.sav";
    public const string AutosaveOldDotSav = "autosave_old.sav";

    /// <summary>
    /// The new-save slot is added first. The second heading is then moved after it, and the
    /// existing saves stream in below. All three autosave names are filtered out, and each
    /// remaining entry is made overwritable.
    /// </summary>
    internal void SetForSave()
    {
        title.Text(SS.Get("newSaveTitle"));

        SaveItem newSave = saveItemPool.GetInstance<SaveItem>();
        
        newSave.gameObject.SetActive(true);
        newSave.rectTransform.SetParent(table.rectTransform);
        currentSaveItems.Add(newSave);
        newSave.SetModel(ModelThread.model);
        newSave.SetNewSave();

        title2.gameObject.SetActive(true);
        title2.rectTransform.SetAsLastSibling();
        
        System.Predicate<string> predicate = s => !IsThisSave(s, AutosaveDotSav) && !IsThisSave(s, AutosaveNewDotSav) && !IsThisSave(s, AutosaveOldDotSav);
        DisplaySaveGames(predicate, false, i => i.SetOverwritable());
    }

    /// <summary>
    /// Compares the end of the path with the name. Clamping handles paths shorter than the name:
    /// "a.sav" against "autosave.sav" starts at index 0 and compares the whole string, giving
    /// false. Any path ending in "autosave.sav" matches, including ones with a longer file name.
    /// </summary>
    private bool IsThisSave(string s, string saveName)
    {
        return s.Substring(Mathf.Clamp(s.Length - saveName.Length, 0, s.Length)) == saveName;
    }

    internal void SetForLoad()
    {
        System.Predicate<string> predicate;
        // While a game is running, the plain autosave is hidden from the load list too. From the
        // menu with no model it is shown. The new and old autosave files are always hidden.
        if (ModelThread.model != null)
        {
            predicate = s => !IsThisSave(s, AutosaveDotSav) && !IsThisSave(s, AutosaveNewDotSav) && !IsThisSave(s, AutosaveOldDotSav);
        }
        else
        {
            predicate = s => !IsThisSave(s, AutosaveNewDotSav) && !IsThisSave(s, AutosaveOldDotSav);
        }

        title.Text(SS.Get("loadGame"));
        DisplaySaveGames(predicate, false, i => i.SetLoadable());
        title2.gameObject.SetActive(false);
    }

    public override void Dismiss()
    {
        // Stops DisplaySaveGamesCo and any thumbnail loads started on this tab, so no more entries
        // are added after dismissal.
        StopAllCoroutines();
        foreach (SaveItem item in this.currentSaveItems)
        {
            item.CleanUp();
            saveItemPool.ReturnToPool(item);
        }
        this.currentSaveItems.Clear();
        // Frees assets, such as thumbnail textures, that are no longer referenced once the entries
        // are cleaned up.
        Resources.UnloadUnusedAssets();
    }

    ObjectPoolContainer saveItemPool;
    Layout table;
    List<SaveItem> currentSaveItems;
    ScrollViewWrapperPanel scrollView;
    TextWrapper title;
    TextWrapper title2;
}
