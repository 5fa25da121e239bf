/*
 * Draws one entry of the save/load menu: a thumbnail, the save name, and details such as map,
 * date, play time, difficulty and DLC. SetNewSave, SetOverwritable and SetLoadable put the entry
 * into a mode by choosing the DoOnClick action and the background colour. The pointer handlers
 * recolour the entry using colours captured in Style, so Style must run before those modes are
 * set. A click opens a confirmation dialog or a name input, then saves, loads or deletes. A
 * finished save plays a pulse animation and then returns through the main menu.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

public class SaveItem : LayoutPanel, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public override void CreateUI()
    {
        base.CreateUI();
        SoundId("save_item");
        Height(200f, false);
        Horizontal().DisableChildForceExpandHeight().ChildAlignment(TextAnchor.MiddleCenter).Pivot(UIAnchor.UpperCenter);
        Add(out thumb, null).Anchor(UIAnchor.UpperCenter, false).Finish();
        Add(out thumbSpacer, null).Width(355f).Height(200f, false).Finish();
        // Builds the thumbnail and a same-sized spacer, then a text column. The column holds the
        // name input and title above two detail columns (map, date and time; difficulty and DLC).
        // A narrow column with the delete button sits on the right.
        Add(out textLayout, null).Vertical().Padding(20f, 20f, 20f, 20f).DisableChildForceExpandHeight().FlexibleWidth(10000000f).OpenStyle(StyleSheet.SaveTitleText).Add(out input, null).OnFinished(new UnityAction<string>(this.OnSaveNameChosen)).Margin(0f, 0f, 10f, 24f).Finish().Add(out title, null).Margin(0f, 0f, 10f, 24f).Finish().CloseStyle().Add(null).Horizontal().DisableChildForceExpandWidth().FlexibleWidth(0.7f).Add(null).Vertical().DisableChildForceExpandHeight().FlexibleWidth(1f).OpenStyle(StyleSheet.SaveDetailsText).Add(out map, null).Margin(0f, 0f, 4f, 4f).FlexibleHeight(0f).Finish().Add(out dayTime, null).Margin(0f, 0f, 4f, 4f).FlexibleHeight(0f).Finish().Add(out time, null).Margin(0f, 0f, 4f, 4f).FlexibleHeight(0f).Finish().CloseStyle().Finish().Add(null).Vertical().DisableChildForceExpandHeight().FlexibleWidth(1f).OpenStyle(StyleSheet.SaveDetailsText).Add(out difficulty, null).Margin(0f, 0f, 4f, 4f).FlexibleHeight(0f).Finish().Add(out dlc, null).Margin(0f, 0f, 4f, 4f).FlexibleHeight(0f).Finish().CloseStyle().Finish().Finish().Finish().Add(out textLayout, null).Vertical().ChildAlignment(TextAnchor.UpperRight).DisableChildForceExpandHeight().Width(50f).OpenStyle(StyleSheet.DeleteSaveButton).Add(out delete, null).Image("exit", 0.5f).OnClick(new Action(this.Delete)).Height(50f, false).Width(50f).Finish().CloseStyle().Finish();
        // The input shows only while naming a new save, and the spacer shows only when there is no
        // thumbnail.
        input.gameObject.SetActive(false);
        thumbSpacer.gameObject.SetActive(false);
    }

    public override void Style()
    {
        base.Style();
        // ColorBlock is a struct, so backgroundBlock is a copy. basicBackgroundColor keeps the
        // styled normal colour so that modes can restore it after SetNewSave changes
        // backgroundBlock.normalColor.
        this.backgroundBlock = style.buttonColorBlock;
        this.basicBackgroundColor = this.backgroundBlock.normalColor;
        this.pressedColor = style.fontColorBlock.pressedColor;
        // The style is opened briefly only to read the font colours that the pointer handlers
        // restore.
        OpenStyle(StyleSheet.SaveDetailsText);
        this.normalDetailsColor = style.fontColor;
        CloseStyle();
        OpenStyle(StyleSheet.SaveTitleText);
        this.normalTitleColor = style.fontColor;
        CloseStyle();
    }

    public void SetModel(Model model)
    {
        // A null model is logged and the texts keep whatever they showed before.
        if (model == null)
        {
            Debug.LogException(new Exception("Model is null in SaveItem. Something has gone wrong."));
            return;
        }
        // With no file name, loadName keeps its earlier value.
        if (model.fileName != null)
        {
            this.loadName = model.fileName.TrimEnd(4); // remove '.sav' for generality
        }
        this.saveName = model.saveName;
        title.Text(model.saveName);
        // A missing map name passes null as the format argument.
        map.Text(SS.Get("mapColon", new object[]
		{
			(model.mapName != null) ? SS.Get(model.mapName) : null
		}));
        time.Text(SS.Get("timeColon", new object[]
		{
			this.ConvertRealTime(model.realSeconds)
		}));
        difficulty.Text(SS.Get("difficultyColon", new object[]
		{
            SS.Get("difficulty" + model.gameParameters.difficulty.UppercaseFirst()).ToLowerInvariant().UppercaseFirst()
		}));
        // The date line shows dayNumber plus one, so day 0 is passed to "dayX" as 1.
        DayTick dayTick = model.dayTick;
        dayTime.Text(SS.Get("dateColon", new object[]
		{
			"<b>{0}</b> - {1}".Insert(DateAndTimeControls.GetTime(dayTick.timeTickNumber), SS.Get("dayX", dayTick.dayNumber + 1))
		}));
        this.dlcTags = model.dlcTags;
        // A save without DLC tags gets an empty DLC line.
        if (this.dlcTags != null)
        {
            dlc.Text(SS.Get("dlcString", new object[]{GetDLCString(dlcTags)}));
        }
        else
        {
            dlc.Text(string.Empty);
        }
    }

    /// <summary>
    /// Appends each localized tag followed by ", " and then applies TrimEnd(2), matching the
    /// two-character separator. For the tags a and b, the text before trimming is "A, B, " using
    /// their localized strings.
    /// </summary>
    private static string GetDLCString(HashSet<string> modelDLCTags)
    {
        if (modelDLCTags != null)
        {
            string result = string.Empty;
            foreach(string tag in modelDLCTags)
            {
                result = result + SS.Get(tag) + ", ";
            }
            result = result.TrimEnd(2);
            return result;
        }
        return string.Empty;
    }

    /// <summary>
    /// Shows the three detail lines again after HideInfo hid them. SaveLoadTab calls this on each
    /// reused entry.
    /// </summary>
    internal void Refresh()
    {
        map.gameObject.SetActive(true);
        dayTime.gameObject.SetActive(true);
        time.gameObject.SetActive(true);
    }

    /// <summary>
    /// The coroutine runs on the given behaviour because SaveLoadTab deactivates this entry before
    /// calling, and Unity cannot start coroutines on an inactive object.
    /// </summary>
    public void SetThumb(string path, MonoBehaviour runCoroutineOn)
    {
        runCoroutineOn.StartCoroutine(LoadThumb(path));
    }

    private IEnumerator LoadThumb(string path)
    {
        // An exception from File.Exists is swallowed, and the file is treated as missing.
        bool exists = false;
        try
        {
            exists = File.Exists(path);
        }
        catch (Exception)
        {

        }

        if (exists)
        {
            yield return Utility.GetTextureFromDisc(path, SetThumbTexture);
        }
        else
        {
            thumb.gameObject.SetActive(false);
            thumbSpacer.gameObject.SetActive(true);
        }

        // The entry is revealed only after the thumbnail is resolved, whether or not it was found.
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Any failure while applying the texture swaps the thumbnail for the spacer so the row keeps
    /// its layout.
    /// </summary>
    private void SetThumbTexture(Texture2D tex)
    {
        try
        {
            thumb.Texture(tex, 0f, false);
            thumb.gameObject.SetActive(true);
            thumbSpacer.gameObject.SetActive(false);
        }
        catch (Exception)
        {
            thumb.gameObject.SetActive(false);
            thumbSpacer.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Seconds are dropped. For example, 3725 seconds gives 1 hour and floor(125 / 60) = 2 minutes.
    /// </summary>
    private string ConvertRealTime(float realSeconds)
    {
        int displayHours = Mathf.FloorToInt(realSeconds / 3600);
        int displayMinutes = Mathf.FloorToInt(realSeconds % 3600 / 60);
        return SS.Get("hoursMinutes", new object[]
		{
			displayHours,
			displayMinutes
		});
    }

    /// <summary>
    /// Turns this entry into the "new save" slot. A click starts naming, the background gets a
    /// distinct colour, the delete button is hidden, and the thumbnail shows the current
    /// screenshot.
    /// </summary>
    public void SetNewSave()
    {
        title.Text(SS.Get("newSave"));
        DoOnClick = new Action(NewSave);
        backgroundBlock.normalColor = Utility.ColorFromHex(902102824L);
        background.color = backgroundBlock.normalColor;
        StartCoroutine(UpdateThumbForNewSave());
        delete.gameObject.SetActive(false);
        interactable = true;
    }

    private IEnumerator UpdateThumbForNewSave()
    {
        // Waits until the end of the frame before reading the camera's current thumbnail. On
        // failure it shows the spacer and logs the error.
        yield return new WaitForEndOfFrame();
        try
        {
            thumb.gameObject.SetActive(true);
            thumbSpacer.gameObject.SetActive(false);
            thumb.Texture(Backbone.instance.worldCamera.takeScreenshotCamera.currentThumb, 0f, true);
        }
        catch(Exception exception)
        {
            thumb.gameObject.SetActive(false);
            thumbSpacer.gameObject.SetActive(true);
            Debug.LogException(new Exception("Error trying to show the screenshot for new save game.", exception));
        }
    }

    private void NewSave()
    {
        // The title is hidden with alpha rather than deactivated, so it keeps its space while the
        // input is shown empty and focused.
        title.canvasGroup.alpha = 0;
        input.gameObject.SetActive(true);
        input.Select();
        input.Text(string.Empty);
        delete.gameObject.SetActive(false);
    }

    private void OnSaveNameChosen(string saveName)
    {
        // An empty name cancels: the title and input are restored and nothing is saved.
        if (saveName == string.Empty)
        {
            title.canvasGroup.alpha = 1;
            input.gameObject.SetActive(false);
            return;
        }

        title.canvasGroup.alpha = 1;
        title.Text(saveName);
        input.gameObject.SetActive(false);
        // Saves under the chosen name using the texture already in the thumbnail. After saving,
        // the animation runs without the fade swap.
        ModelThread.model.SaveFromRenderThread(saveName, thumb.GetTexture(), delegate
        {
            AnimateSaveThenReturn(false);
        });
    }

    /// <summary>
    /// Marks an existing save as one that can be overwritten. A click asks for confirmation before
    /// saving over it.
    /// </summary>
    public void SetOverwritable()
    {
        interactable = true;
        delete.gameObject.SetActive(true);
        DoOnClick = new Action(Overwrite);
        backgroundBlock.normalColor = this.basicBackgroundColor;
        background.color = backgroundBlock.normalColor;
    }

    private void Overwrite()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);

        ConfirmationDialog dialog;
        Backbone.instance.mainMenu.Add(out dialog);
        
        // Cancel does nothing. Confirm saves under this entry's saveName with the camera's current
        // thumbnail, then animates with the fade swap so the new details appear.
        dialog.Title(SS.Get("overwriteTitle")).Text(SS.Get("overwriteConfirmation")).FlatTextButton(SS.Get("cancel"), null, false).FlatTextButton(SS.Get("overwrite"), delegate
        {
            ModelThread.model.SaveFromRenderThread(saveName, Backbone.instance.worldCamera.takeScreenshotCamera.currentThumb, delegate
            {
                AnimateSaveThenReturn(true);
            });
        }, true).Finish();

        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }

    /// <summary>
    /// With doFadeChange, the text and thumbnail fade out and back in (0.2 s each way). The text is
    /// rebound to the live model, and the thumbnail is replaced by the newest screenshot.
    /// </summary>
    private void AnimateSaveThenReturn(bool doFadeChange)
    {
        if (doFadeChange)
        {
            UITransitions.FadeOut(textLayout.gameObject, 0.2f, delegate
            {
                SetModel(ModelThread.model);
                UITransitions.FadeIn(textLayout.gameObject, 0.2f);
            });
            UITransitions.FadeOut(thumb.gameObject, 0.2f, delegate
            {
                try
                {
                    thumb.Texture(Backbone.instance.worldCamera.takeScreenshotCamera.currentThumb, 0f, true);
                    thumbSpacer.gameObject.SetActive(false);
                    UITransitions.FadeIn(thumb.gameObject, 0.2f);
                }
                catch (Exception)
                {
                    thumb.gameObject.SetActive(false);
                    thumbSpacer.gameObject.SetActive(true);
                    Debug.LogException(new Exception("Error trying to show the screenshot on a new save game."));
                }
            });
        }

        // The scale goes to 0.95 over 1 s, then to 1.02 over 0.1 s, then back to 1 over 0.07 s.
        // After a further 0.6 s delay the menu returns, roughly 1.77 s after the save callback.
        GoTweenConfig scaleTweenConfig = new GoTweenConfig().scale(Vector3.one * 0.95f, false).setEaseType(GoEaseType.CubicOut);
        Go.to(rectTransform, 1, scaleTweenConfig).setOnCompleteHandler(delegate
        {
            Go.to(rectTransform, 0.1f, new GoTweenConfig().scale(Vector3.one * 1.02f, false).setEaseType(GoEaseType.QuadOut)).setOnCompleteHandler(delegate
            {
                Go.to(rectTransform, 0.07f, new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler(delegate
                {
                    StartCoroutine(Utility.DoWithDelay(0.6f, delegate
                    {
                        Backbone.instance.mainMenu.ReturnClick();
                    }));
                });
            });
        });

        // The background colour tween runs alongside the first scale step and has the same 1 s
        // duration.
        Go.to(background, 1, new GoTweenConfig().colorProp("color", Utility.ColorFromHex(448192511L), false).setEaseType(GoEaseType.CubicOut));
        Backbone.instance.PlaySound(SoundData.Create("do_save"));
    }

    public void SetLoadable()
    {
        // When the save needs DLC that is not installed, the entry is greyed out and hover and
        // press colours are suppressed. OnPointerClick does not check interactable, so a click
        // still opens the DLC warning.
        if (!Model.AreDLCInstalledForLoad(dlcTags))
        {
            DoOnClick = new Action(DLCWarning);
            interactable = false;
            background.color = cannotLoadColor;
            return;
        }
        interactable = true;
        DoOnClick = new Action(Load);
        backgroundBlock.normalColor = this.basicBackgroundColor;
        background.color = backgroundBlock.normalColor;
    }

    internal void HideInfo()
    {
        map.gameObject.SetActive(false);
        dayTime.gameObject.SetActive(false);
        time.gameObject.SetActive(false);
    }

    /// <summary>
    /// While a game is running, loading asks for confirmation first. From a menu with no model, it
    /// loads immediately.
    /// </summary>
    private void Load()
    {
        if (ModelThread.model != null)
        {
            OpenStyle(StyleSheet.Global);
            OpenStyle(StyleSheet.MainMenu);
            OpenStyle(StyleSheet.ConfirmationDialog);

            ConfirmationDialog dialog;
            Backbone.instance.mainMenu.Add(out dialog);

            dialog.Title(SS.Get("loadGame")).Text(SS.Get("loadGameConfirmation")).FlatTextButton(SS.Get("cancel"), null, false).FlatTextButton(SS.Get("loadGame"), delegate
            {
                Backbone.instance.Load(loadName, false, true);
                Backbone.instance.PlaySound(SoundData.Create("do_load"));
            }, true).Finish();

            CloseStyle();
            CloseStyle();
            CloseStyle();
            UITransitions.FadeIn(dialog.gameObject);
        }
        else
        {
            Backbone.instance.Load(loadName, false, true);
            Backbone.instance.PlaySound(SoundData.Create("do_load"));
        }
    }

    private void DLCWarning()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);

        ConfirmationDialog dialog;
        Backbone.instance.mainMenu.Add(out dialog);
        dialog.Title(SS.Get("dlcDialogTitle")).Text(SS.Get("dlcDialogText", GetDLCString(dlcTags))).FlatTextButton(SS.Get("ok"), null, false).Finish();

        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }

    /// <summary>
    /// Hover plays a sound built from soundId and highlights the background, unless the entry is
    /// not interactable.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!interactable)
        {
            return;
        }
        Backbone.instance.PlaySound(SoundData.Create("hover_" + soundId));
        background.color = backgroundBlock.highlightedColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }
        background.color = backgroundBlock.normalColor;
        title.Color(normalTitleColor);
        map.Color(normalDetailsColor);
        time.Color(normalDetailsColor);
        dayTime.Color(normalDetailsColor);
    }

    /// <summary>
    /// The click sound and DoOnClick run even when the entry is not interactable.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {

        Backbone.instance.PlaySound(SoundData.Create("click_" + soundId));
        if (DoOnClick != null)
        {
            DoOnClick();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }
        background.color = backgroundBlock.pressedColor;
        title.Color(pressedColor);
        map.Color(pressedColor);
        time.Color(pressedColor);
        dayTime.Color(pressedColor);
    }

    /// <summary>
    /// On release the pointer is still over the entry, so the background returns to highlighted
    /// rather than normal.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }
        background.color = backgroundBlock.highlightedColor;
        title.Color(normalTitleColor);
        map.Color(normalDetailsColor);
        time.Color(normalDetailsColor);
        dayTime.Color(normalDetailsColor);
    }

    /// <summary>
    /// Releases the thumbnail. SaveLoadTab calls this before returning the entry to the pool.
    /// </summary>
    public void CleanUp()
    {
        thumb.CleanUp();
    }

    private void Delete()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);

        ConfirmationDialog dialog;
        Backbone.instance.mainMenu.Add(out dialog);
        // On confirm, the local save and thumbnail files are deleted first, then the storefront
        // copies, and then the row shrinks away. Any exception logs and skips the remaining steps;
        // for example, a failed local delete leaves the cloud files and the row in place.
        dialog.Title(SS.Get("confirmDelete")).Text(SS.Get("confirmDeleteText")).FlatTextButton(SS.Get("cancel"), null, false).FlatTextButton(SS.Get("confirmDelete"), delegate
        {
            
            string path = Model.GetSaveName(this.saveName);
            string thumbPath = Model.GetThumbName(this.saveName);

            // 1. Try to delete local files.
            try
            {
                this.SetNotReadOnly(path);
                File.Delete(path);
                
                this.SetNotReadOnly(thumbPath);
                File.Delete(thumbPath);

                Backbone.instance.storefront.DeleteFile(Model.GetCloudSavesPathDotSav(saveName));
                Backbone.instance.storefront.DeleteFile(Model.GetCloudSavesPathDotPng(saveName));

                GoTweenConfig deleteScaleTweenConfig = new GoTweenConfig().scale(0, false).setEaseType(GoEaseType.QuadIn);
                Go.to(rectTransform, 0.3f, deleteScaleTweenConfig).setOnCompleteHandler(delegate
                {
                    // The scale is restored after deactivation, so a pooled entry shows at full
                    // size when reused.
                    gameObject.SetActive(false);
                    rectTransform.localScale = Vector3.one;
                });

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }, true).Finish();

        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }

    /// <summary>
    /// Clears the read-only flag so File.Delete can remove the file. Errors are only logged, so the
    /// delete is still attempted afterwards.
    /// </summary>
    private void SetNotReadOnly(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                new FileInfo(path).IsReadOnly = false;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Before deleting, unable to set read only flag to false on existing file: " + path, e));
        }
    }

    private RawImageWrapper thumb;
    private Spacer thumbSpacer;
    private TextWrapper title;
    private InputWrapper input;
    private TextWrapper map;
    private TextWrapper time;
    private TextWrapper dayTime;
    private TextWrapper difficulty;
    private TextWrapper dlc;
    private Layout textLayout;
    private FlatImageButton delete;
    private string loadName;
    private string saveName;
    private HashSet<string> dlcTags;
    private ColorBlock backgroundBlock;
    private Color basicBackgroundColor;
    private Color pressedColor;
    private Color normalDetailsColor;
    private Color normalTitleColor;
    /// <summary>
    /// Public, so the owning tab or a mode setter can replace what a click does.
    /// </summary>
    public Action DoOnClick;

    private bool interactable = true;

    /// <summary>
    /// Colour used for saves that cannot be loaded because of missing DLC.
    /// </summary>
    private static Color cannotLoadColor = Utility.ColorFromHex(2267749725L);
}
