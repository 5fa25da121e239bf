/*
 * Holds five object-window components, each deciding from the selected object's data whether to
 * show itself. They cover a sticker grid for objects with any listed spec, debug controls for
 * animals, a debug break button for chemistry objects, the entrance price and open state with a
 * toggle, and a guest's recent thoughts with debug moodlet buttons. Each CreateUI builds its
 * layout once, and UpdateValues reads model values and queues render-thread work that sets text
 * and shows or hides the component. Grow, ShiftColor, ShiftPattern, Break and the entrance toggle
 * change the model inside ModelThread.Do, and every PostDismiss here is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace WindowComponents {
  public class StickerGridSpec : Layout, IWindowComponent {
    StickerGrid stickerGrid;

    /// <summary>
    /// Spec names that make the sticker grid appear. An object needs to have only one of them.
    /// </summary>
    static List<string> stickerGridSpecs = new List<string>() {
      "animal",
      "chemistry",
      "aquascaping",
      "itemBox",
      "pump",
      "tank",
      "autofeeder",
      "connectTo"
    };

    public override void CreateUI() {

      base.CreateUI();
      // The instance id keys the hide work queued by UpdateValues.
      id = GetInstanceID().ToString();

      Vertical()
        .DisableChildForceExpandWidth()
        .ChildAlignment(TextAnchor.UpperCenter)
        .Add(out stickerGrid)
          .SetCellCapAndSpacingFactor(54, 0)
          .Padding(10, 10, 10, 10)
          .FlexibleHeight(0)
          .Width(295).Height(170)
        .Finish()
        .Finish();
    }

    public override void Style() {

      base.Style();
    }

    public void UpdateValues( ObjectData cachedObject ) {
      // The grid is given the object first, and the closure then reads its row count on the render
      // thread.
      if( cachedObject.HasOneOfSpec( stickerGridSpecs ) ) {
        stickerGrid.SetObject( cachedObject );
        RenderThread.Do( () => {
          // Height follows the row count: 0 or 1 rows give 60, 2 give 120, 3 give 167, and 4 or
          // more give 205. This replaces the 170 set in CreateUI.
          int rows = stickerGrid.GetRows();
          if (rows <= 1) {
            stickerGrid.Height(60);
          } else if (rows == 2) {
            stickerGrid.Height(120);
          } else if (rows == 3) {
            stickerGrid.Height(167);
          } else {
            stickerGrid.Height(205);
          }
          gameObject.SetActive( true );
        } );
      } else {
        RenderThread.Do( id, () => {
          gameObject.SetActive( false );
        } );
      }
    }

    public void PostDismiss() { }
  }


  /// <summary>
  /// Debug-only animal controls. The buttons are created only when showDebugInfo is on, and
  /// UpdateValues does nothing otherwise, so the button fields are touched only when they exist.
  /// </summary>
  public class Animal : Layout, IWindowComponent {
    FlatTextButton growButton;
    FlatTextButton shiftColor;
    FlatTextButton shiftPattern;
    ObjectData currentObject;

    public override void CreateUI() {

      base.CreateUI();
      id = GetInstanceID().ToString();

      if( Parameters.values.showDebugInfo ) {
        Vertical()
          .Add(out growButton).Text("GROW!").OnClick(Grow).Width(35).Height(25)
          .Finish()
          .Add(out shiftColor).Text("SHIFT COLOR").OnClick(ShiftColor).Width(35).Height(25)
          .Finish()
          .Add(out shiftPattern).Text("SHIFT PATTERN").OnClick(ShiftPattern).Width(35).Height(25)
          .Finish()
        .Finish();
      }
    }

    public override void Style() {

      base.Style();
    }


    /// <summary>
    /// Growth happens only below the last stage. With 3 stages, stages 0 and 1 can grow and stage 2
    /// cannot. The object is captured so the queued check uses the one selected at click time.
    /// </summary>
    void Grow() {
      if( currentObject != null ) {
        ObjectData cache = currentObject;
        ModelThread.Do( () => {
          if( cache.animal.stageNumber < cache.GetSpec().animal.stages.Count - 1 ) {
            cache.animal.Grow();
          }
        } );
      }
    }

    void ShiftColor() {
      if ( currentObject != null ) {
        ObjectData cache = currentObject;
        ModelThread.Do(() => {
          // The breeding parent record is looked up by uid and created on first use, so the shift
          // also works for animals not yet registered.
          var hatcheryParent = cache.model.playerData.autoBreedingManager.GetParentData(cache.uid);

          if (hatcheryParent == null) {
            hatcheryParent = cache.model.playerData.autoBreedingManager.AddParent(cache);
          }
          // The hue cycles through the hybridiser's hues; with 4 hues, hue 3 wraps to 0. The
          // visual refresh is then queued back on the render thread.
          hatcheryParent.hue = (hatcheryParent.hue + 1) % cache.Get<AnimalStats>(Events.GetAnimalStats).hybridiser.hues.Length;
          RenderThread.Do(() => { cache.RefreshEditVisualObject();});
        });
      }
    }

    void ShiftPattern() {
      if( currentObject != null ) {
        ObjectData cache = currentObject;
        ModelThread.Do(() => {
          var hatcheryParent = cache.model.playerData.autoBreedingManager.GetParentData(cache.uid);

          if (hatcheryParent == null) {
            hatcheryParent = cache.model.playerData.autoBreedingManager.AddParent(cache);
          }
          // The pattern wraps around in the same way as the hue, over the pattern count.
          hatcheryParent.pattern = (hatcheryParent.pattern + 1) % cache.Get<AnimalStats>(Events.GetAnimalStats).hybridiser.patterns.Length;
          RenderThread.Do(() => { cache.RefreshEditVisualObject(); });
        });
      }
    }

    public void UpdateValues( ObjectData cachedObject ) {

#pragma warning disable 0429
  // ReSharper disable ConditionIsAlwaysTrueOrFalse
      if( Parameters.values.showDebugInfo ) {
        currentObject = cachedObject;

        // The component is shown only for animals that are not tanks.
        if( cachedObject.animal != null && cachedObject.tank == null ) {

          var isHybrid = false;
          // Without breeding, the animal counts as non-hybrid and the shift buttons stay hidden.
          // With breeding, having a hybridiser makes it hybrid.
          if (cachedObject.model.IsBreedingPresent()) {
            isHybrid = cachedObject.Get<AnimalStats>(Events.GetAnimalStats).hybridiser != null;
          }

          RenderThread.Do( id, () => {
            shiftColor.gameObject.SetActive(isHybrid);
            shiftPattern.gameObject.SetActive(isHybrid);
            
            gameObject.SetActive( true );
          } );
        } else {
          RenderThread.Do( id, () => {
            gameObject.SetActive( false );
          } );
        }
      }
  // ReSharper restore ConditionIsAlwaysTrueOrFalse
#pragma warning restore 0429
    }

    public void PostDismiss() {
    }

  }


  /// <summary>
  /// A chemistry panel holding only a debug break button, which is hidden outside debug mode.
  /// </summary>
  public class Chemistry : Layout, IWindowComponent {
    CheckboxSlider whenEfficiencyDrops;
    TextWrapper state;
    FlatTextButton breakButton;
    ObjectData currentObject;

    public override void CreateUI() {

      base.CreateUI();
      id = GetInstanceID().ToString();

      Vertical()
        .Add(out breakButton).Text("BREAK!").OnClick(Break).Width(35).Height(20)
        .Finish()
      .Finish();

      if( !Parameters.values.showDebugInfo ) {
        breakButton.gameObject.SetActive( false );
      }
    }

    public override void Style() {

      base.Style();
    }
    
    void Break() {
      if( currentObject != null ) {
        ObjectData cache = currentObject;
        ModelThread.Do( () => {
          // The breakdown tick is set to the current model tick.
          cache.chemistry.breakdownOnTick = ModelThread.model.tickNumber;
        } );
      }
    }

    public void UpdateValues( ObjectData cachedObject ) {

      // The object is stored even when the panel ends up hidden, so Break always has the latest
      // object.
      currentObject = cachedObject;

      // The panel is shown only for chemistry objects that are neither tanks nor animals.
      if( cachedObject.chemistry != null && cachedObject.tank == null && cachedObject.animal == null ) {

        RenderThread.Do( id, () => {
          gameObject.SetActive( true );
        } );
      } else {
        RenderThread.Do( id, () => {
          gameObject.SetActive( false );
        } );
      }
    }

    public void PostDismiss() {
    }

  }


  public class Entrance : Layout, IWindowComponent {
    TextWrapper entrancePriceLabel;
    TextWrapper entranceState;
    ObjectData currentObject;

    public override void CreateUI() {

      base.CreateUI();
      id = GetInstanceID().ToString();

      Vertical()
        .Add(out entrancePriceLabel)
          .Margin(10, 10, 0, 0)
          .Alignment(TextAlignmentOptions.MidlineLeft)
          .Height(30)
        .Finish()
        .Add().Horizontal().DisableChildForceExpandWidth().ScaledSpacing(15).Height(30)
          .Add(out entranceState)
            .Margin(10, 10, 0, 0)
            .Alignment(TextAlignmentOptions.MidlineLeft)
            .Height(30)
            .Width(170)
          .Finish()
          .OpenStyle(StyleSheet.GameBarButtons)
            .Add<FlatTextButton>().Text(SS.Get("toggleEntrance")).OnClick(ToggleEntranceState)
            .Width(90)
            .Finish()
          .CloseStyle()
        .Finish()
        .Add<Spacer>().Height(10)
        .Finish()
      .Finish();
    }

    public override void Style() {

      base.Style();
    }

    public void UpdateValues( ObjectData cachedObject ) {

      if( cachedObject.entrance != null ) {

        currentObject = cachedObject;

        // The entrance price is read from player resources and rounded to a whole number for
        // display.
        int entrancePrice = Mathf.RoundToInt( (float)ModelThread.model.playerData.resources.GetEntrancePrice() );
        string entranceStateString = cachedObject.entrance.open ? SS.Get( "open" ) : SS.Get( "closed" );

        RenderThread.Do( id, () => {
          gameObject.SetActive( true );
          entrancePriceLabel.Text( SS.Get( "entrancePriceIs", entrancePrice ) );
          // Debug mode replaces the open/closed text with the fractional rank and the entrance
          // rate computed from it. Both are read inside the render closure.
          if( Parameters.values.showDebugInfo ) {
            entranceState.Text( "Fractional rank: {0}, Entrance rate: ={1}".Insert( ModelThread.model.playerData.resources.GetFractionalRankNumber(), ModelThread.model.gameParameters.GetEntranceRate( ModelThread.model.playerData.resources.GetFractionalRankNumber() ) ) );
          } else {
            entranceState.Text( SS.Get( "entranceStateIs", entranceStateString ) );
          }
        } );
      } else {
        RenderThread.Do( id, () => {
          gameObject.SetActive( false );
        } );
      }
    }

    /// <summary>
    /// Relies on UpdateValues having set currentObject for an entrance. A locked-closed entrance is
    /// not toggled; instead, a notification is shown on the render thread.
    /// </summary>
    void ToggleEntranceState() {
      ModelThread.Do( () => {
        if( !currentObject.entrance.lockedClosed ) {
          currentObject.entrance.ToggleOpen();
        } else {
          RenderThread.Do( () => {
            Backbone.instance.gameUI.notificationBox
              .SetNotification( SS.Get( "cannotOpenEntranceUntilFurtherObjectivesAreComplete" ) );
          } );
        }
      } );
    }

    public void PostDismiss() {
    }

  }
  

  public class Guest : Layout, IWindowComponent {
    TextWrapper moodlets;
    TextWrapper recentThoughts;
    ObjectData currentObject;

    FlatTextButton followButton;
    FlatTextButton tired;
    FlatTextButton thirsty;
    FlatTextButton hungry;
    FlatTextButton needToilet;

    public override void CreateUI() {

      base.CreateUI();
      id = GetInstanceID().ToString();

      Vertical()
        .Add(out recentThoughts )
          .Margin( 20, 20, 11, 11 )
        .Finish()
          .Add( out followButton ).Text( "FOLLOW" ).OnClick( Follow ).Width( 35 ).Height( 20 )
          .Finish()
          .Add( out tired ).Text( "TIRED" ).OnClick(Tired).Width(35).Height(20)
          .Finish()
          .Add( out thirsty ).Text( "THIRSTY" ).OnClick(Thirsty).Width(35).Height(20)
          .Finish()
          .Add( out hungry ).Text( "HUNGRY" ).OnClick( Hungry ).Width( 35 ).Height( 20 )
          .Finish()
          .Add( out needToilet ).Text( "NEED TOILET" ).OnClick(Toilet).Width(35).Height(20)
          .Finish()
      .Finish();

      // All five guest buttons are debug tools and are hidden otherwise.
      if( !Parameters.values.showDebugInfo ) {
        followButton.gameObject.SetActive( false );
        tired.gameObject.SetActive( false );
        thirsty.gameObject.SetActive( false );
        hungry.gameObject.SetActive( false );
        needToilet.gameObject.SetActive( false );
      }
    }

    void Follow() {
      // Points the visual debugger at this guest's uid.
      Backbone.instance.gameScene.visualDebugger.guestUID = currentObject.uid;
    }

    void Tired() {
      // Tired, Thirsty, Hungry and Toilet each set one moodlet of the current guest to zero
      // directly when clicked.
      currentObject.guest.moodlets[ GuestData.Moodlet.energy ] = 0;
    }

    void Thirsty() {
      currentObject.guest.moodlets[ GuestData.Moodlet.thirst ] = 0;
    }

    void Hungry() {
      currentObject.guest.moodlets[ GuestData.Moodlet.hunger ] = 0;
    }

    void Toilet() {
      currentObject.guest.moodlets[ GuestData.Moodlet.bladder ] = 0;
    }

    public override void Style() {
      base.Style();
    }

    public void UpdateValues( ObjectData cachedObject ) {

      if( cachedObject.guest != null ) {

        currentObject = cachedObject;
        // The thoughts are read before queuing, so the render closure only sets the text.
        string thoughtString = cachedObject.guest.GetRecentThoughts();
        RenderThread.Do( id, () => {
          gameObject.SetActive( true );
          recentThoughts.Text( thoughtString );
        } );
      } else {
        // Objects without guest data hide the component.
        RenderThread.Do( id, () => {
          gameObject.SetActive( false );
        } );
      }
    }

    public void PostDismiss() {
    }

  }

}
