/*
 * Clock button showing the game time and day, with a pause badge; it is also the control for
 * opening the entrance and toggling pause. Model reads run inside ModelThread.Do, and UI changes
 * are posted back through RenderThread.Do. While a forced pause is active, the button shows that
 * pause's statement and image. Clicks then run its callback instead of toggling pause, until
 * ClearForcedPauseModelThread restores the clock.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UE = UnityEngine;

public class DateAndTimeControls : FlatImageTextButton {


	public ImageWrapper pauseIndicator;

    System.Action forcedPauseCallback;

    public override void CreateUI(){
        base.CreateUI();
		SoundId("time_control");
       Image("clock",0.7f);
       OnClick(ButtonClicked);

       Add(out pauseIndicator)
            .Image("pause",0.5f,false)
            .Anchor(UIAnchor.TopLeft)
            .X(-20)
            .Y(-20)
        ;

		textWrapper.Width(159).Height(44);

        // At start, the first forced pause takes precedence over the normal time display. The
        // badge then follows the model's paused flag.
        ModelThread.Do(()=>{
            if(!ModelThread.model.dateAndTimeData.IsForcedPaused()){
                UpdateValuesModelThread();
            }
            else{
                System.Collections.Generic.List<ForcedPause> fp = ModelThread.model.dateAndTimeData.forcedPauses;
                RenderThread.Do(()=>{
                    UpdateForcedPauseState(fp[0]);
                });
            }
            RenderThread.Do(()=>{
                SetPauseIndicator(ModelThread.model.isPaused);
            });
        });
        return;
    }

    public override void Style(){
        base.Style();
        pauseIndicator.Color(iconColorBlock.normalColor);
    }

    public void UpdateValuesModelThread(){
       if(!IsBeforeFirstOpening()){
            DayTick dt = ModelThread.model.dateAndTimeData.dayTick;
            // dayNumber counts from zero, so the first day shows as day 1.
            int day = dt.dayNumber+1;

            string toRender = (ExtensionMethods.Insert("<b>{0}</b> - {1}", GetTime(dt.timeTickNumber), SS.Get("dayX", day)) + (ModelThread.model.GetObjectByTag("entrance").entrance.open?string.Empty:SS.Get("closedToPublic")));
            bool isPaused = ModelThread.IsPaused();
            RenderThread.Do(()=>{
                Text(toRender);
                pauseIndicator.gameObject.SetActive(isPaused);
            });
        }
        else{
            SetClickToOpen();
        }
    }

    public static string GetTime(long timeTickNumber){
        // Elapsed minutes are floored to whole clock increments and added to the day start. For
        // example, with 10 ticks per minute and a 15-minute increment, tick 1234 gives 123.4
        // minutes, which floors to 8 increments, or 120 minutes after the start.
        int minutes = Mathf.FloorToInt((float)timeTickNumber / (float)DateAndTimeData.TicksInGameMinute / (float)DateAndTimeData.MinutesInClockIncrement ) * DateAndTimeData.MinutesInClockIncrement;
        System.TimeSpan t = new System.TimeSpan(0, DateAndTimeData.DayStartTimeInMinutes + minutes, 0);
        // TimeSpan.Hours drops whole days, so times past midnight wrap to 00.
        return string.Format("{0:00}:{1:00}", t.Hours, t.Minutes);
    }

    public void ButtonClicked(){
        if(ModelThread.model == null){
            return;
        }
        // A forced pause's callback takes priority over opening or pausing.
        if(forcedPauseCallback!=null){
            forcedPauseCallback();
            return;
        }
        // The first click opens the entrance and toggles pause, unless the scenario still locks
        // opening.
        if(IsBeforeFirstOpening()){
            ModelThread.Do(()=>{
                if(!ModelThread.model.playerData.scenario.IsOpenLocked()){
                    ModelThread.model.GetObjectByTag("entrance").entrance.SetOpen();
                    ModelThread.TogglePausedModelThread();
                   RenderThread.Do(()=>{
                        SingletonPrefab<Backbone>.instance.PlaySound("open_first_time");
                    });
                }
                else{
                    RenderThread.Do(()=>{
                        SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("completeOtherObjectivesFirst"),null);
                    });
                }
            });
        }
        else{
            ModelThread.Do(()=>{
                if(!ModelThread.model.dateAndTimeData.IsForcedPaused()){
                    ModelThread.TogglePausedModelThread();
                }
            });
        }
    }

    private bool IsBeforeFirstOpening()
    {
        // True only while the entrance is closed and no time has passed.
        return !ModelThread.model.GetObjectByTag("entrance").entrance.open && ModelThread.model.dayTick.ToTicks()==0;
    }

    void SetClickToOpen()
    {
        RenderThread.Do(()=>{
            Text(SS.Get("clickToOpen"));
			pauseIndicator.gameObject.SetActive(false);
        });
    }

    public void ClearForcedPauseModelThread()
    {
        UpdateValuesModelThread();
        // Drops the forced-pause callback and colour override and puts the clock icon back.
        RenderThread.Do(()=>{
            forcedPauseCallback = null;
            tempIgnoreColorBlock = false;
            Image("clock",0.7f);
        });
    }

	internal void UpdateForcedPauseState(ForcedPause forcedPause)
	{
		Text(SS.Get(forcedPause.statementCode));
		SetPauseIndicator(true);
		forcedPauseCallback = forcedPause.GetCallback();
		tempIgnoreColorBlock = forcedPause.ignoreColorBlock;
		Image(forcedPause.image, 0.55f);
	}

	internal void SetPauseIndicator(bool pauseStatus) {
		pauseIndicator.gameObject.SetActive(pauseStatus);
	}

	/// <summary>
	/// Tints the pause badge to match the icon's hover colours.
	/// </summary>
	public override void OnPointerEnter(PointerEventData eventData){
		base.OnPointerEnter(eventData);
		if(interactable){
			pauseIndicator.Color(iconColorBlock.highlightedColor);
		}
	}

	public override void OnPointerExit(PointerEventData eventData){
		base.OnPointerExit(eventData);
		if(interactable){
			pauseIndicator.Color(iconColorBlock.normalColor);
		}
	}
}
