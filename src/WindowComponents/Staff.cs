/*
 * Shows one staff member in an object window as three tabbed panels: roles with skill bars, salary
 * and task controls; talents with talent bars; and an advanced panel with task filters and, when
 * present, accessories. CreateUI builds the layout once and binds each panel to a tab.
 * UpdateValues then copies the member's data into local dictionaries and queues a render-thread
 * closure that fills, creates and hides bars from those copies. Fire, CancelTask and LevelUp act
 * through ModelThread.Do on the member last passed to UpdateValues, and PostDismiss clears that
 * member the same way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WindowComponents {
  public class Staff : Layout, IWindowComponent {
    TextWrapper salaryText;
    Layout roles;
    Layout skillBarContainer;
    Layout talents;
    Layout talentsContainer;
    Layout advanced;
    List<ToggleSkillBar> skillBars = new List<ToggleSkillBar>();
    List<SkillBar> talentBars = new List<SkillBar>();
    TaskFilterGrid taskFilterGrid;
    List<string> skillNamesSorted = new List<string>();
    ZoneButton zoneButton;
    /// <summary>
    /// Member last passed to UpdateValues with staff data. The button handlers read it inside
    /// ModelThread.Do, and a change of reference here is what triggers the tab reset.
    /// </summary>
    ObjectData currentStaffMember;
    TextWrapper itemText;
    Tabs tabs;
    FlatTextButton cancelButton;
    FlatTextButton levelUp;
    TextWrapper accessoryTitle;
    BackgroundImage accessoryUnderline;
    AccessoryGrid accessoryGrid;
    /// <summary>
    /// Tab index to select the next time a different member is shown. Tabs are added as roles,
    /// talents, advanced, so 2 opens the advanced panel. It returns to 0 once it has been applied.
    /// </summary>
    int openOnTab;

    public override void CreateUI() {

      base.CreateUI();
      // The instance id keys the render-thread work that UpdateValues queues.
      id = GetInstanceID().ToString();

      // Three panels are built under the tab bar: talents, roles and advanced. Their order here
      // does not decide tab order; the AddTextTab calls below do.
      Vertical()
        .ChildAlignment(TextAnchor.UpperCenter)
        .Add<Tabs>(out tabs)
          .Horizontal()
            .Spacing(1)
            .Pivot(0.5f, 1.0f)
            .Anchor(UIAnchor.HorizontalTopStretch)
            .Height(29)
          .Finish()
        .Add(out talents).Vertical().Padding(19, 19, 0, 0).DisableChildForceExpandHeight().DisableChildForceExpandWidth().FlexibleHeight()
          .OpenStyle(StyleSheet.StaffTitle)
            .OpenStyle(StyleSheet.StaffSubTitle)
              .Add<TextWrapper>().Text(SS.Get("talents")).Alignment(TextAlignmentOptions.Midline).Margin(0, 0, 22, 2).FlexibleHeight()
            .Finish()
          .CloseStyle()
          .CloseStyle()
          .OpenStyle(StyleSheet.MiniTitle)
          .Add<BackgroundImage>().FixedHeight(1)
          .Finish()
          .CloseStyle()
          .Add(out talentsContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0, 0, 11, 10).FlexibleHeight()
          .Finish()
        .Finish()
        .Add(out roles).Vertical().Padding(19, 19, 0, 0).DisableChildForceExpandHeight().DisableChildForceExpandWidth().FlexibleHeight()

          .Add().Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.LowerCenter).Padding(0, 0, 0, 2).Height(42)
            .OpenStyle(StyleSheet.StaffTitle)
            .OpenStyle(StyleSheet.StaffSubTitle)
            .Add<TextWrapper>().Text(SS.Get("roles")).Alignment(TextAlignmentOptions.Left).FlexibleWidth().Height(33)
            .Finish()
            .CloseStyle()
            .CloseStyle()

            .OpenStyle(StyleSheet.StaffSalaryInWindow)
            .Add<TextWrapper>(out salaryText).Alignment(TextAlignmentOptions.Right).FlexibleWidth().Height(33)
            .Finish()
            .CloseStyle()
          .Finish()

          .OpenStyle(StyleSheet.MiniTitle)
          .Add<BackgroundImage>().FixedHeight(1)
          .Finish()
          .CloseStyle()

          .Add(out skillBarContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0, 0, 11, 10).Spacing(2).FlexibleHeight()
          .Finish()

          .OpenStyle(StyleSheet.ZoneButton)
          .Add<ZoneButton>(out zoneButton).Margin(4).FlexibleWidth().Height(50)
          .Finish()
          .CloseStyle()

          .OpenStyle(StyleSheet.FireButton)
          .Add().Horizontal().ScaledSpacing(20).Padding(0, 0, 11, 10)
            .OpenStyle(StyleSheet.CurrentTaskText)
            .Add<TextWrapper>(out itemText).Alignment(TextAlignmentOptions.MidlineLeft).PreferredWidth(158).PreferredHeight(0)
            .Finish()
            .CloseStyle()
            .Add().Vertical().ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandHeight().DisableChildForceExpandWidth().Height(60)
              .OpenStyle(StyleSheet.CancelButton)              
              .Add<FlatTextButton>(out cancelButton).Text(SS.Get("cancel")).OnClick(CancelTask).Height(29).Width(80)
              .Finish()
              .CloseStyle()
              .Add<Spacer>().Height(2)
              .Finish()
              .Add<FlatTextButton>().Text(SS.Get("fire")).OnClick(Fire).Height(29).Width(80)
              .Finish()
            .Finish()
          .Finish()
          .CloseStyle()

          .Add<FlatTextButton>(out levelUp).Text("LEVEL UP").OnClick(LevelUp).FlexibleWidth().Height(20)
          .Finish()

        .Finish()

        .Add(out advanced).Vertical().Padding(19, 19, 0, 0).DisableChildForceExpandHeight().DisableChildForceExpandWidth().FlexibleHeight()
          .OpenStyle(StyleSheet.StaffTitle)
            .OpenStyle(StyleSheet.StaffSubTitle)
              .Add<TextWrapper>().Text(SS.Get("disallowedTitle")).Alignment(TextAlignmentOptions.Midline).Margin(0, 0, 22, 2).FlexibleHeight()
            .Finish()
          .CloseStyle()
          .CloseStyle()
          .OpenStyle(StyleSheet.MiniTitle)
          .Add<BackgroundImage>().FixedHeight(1)
          .Finish()
          .CloseStyle()


          .Add(out taskFilterGrid).Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 6).CellSize(43, 43)
          .Finish()

            .OpenStyle(StyleSheet.StaffTitle)
            .OpenStyle(StyleSheet.StaffSubTitle)
              .Add(out accessoryTitle).Text(SS.Get("accessoryTitle")).Alignment(TextAlignmentOptions.Midline).Margin(0, 0, 22, 2).FlexibleHeight()
            .Finish()
          .CloseStyle()
          .CloseStyle()

          .OpenStyle(StyleSheet.MiniTitle)
          .Add(out accessoryUnderline).FixedHeight(1)
          .Finish()
          .CloseStyle()

          .Add(out accessoryGrid).Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 6).CellSize(43, 43)
          .Finish()

          .Add<Spacer>().Height(10)
          .Finish()

        .Finish();

      // The skill bar pool starts empty; UpdateValues creates bars on demand.
      skillBars = new List<ToggleSkillBar>();

      

      // The level-up button is a debug tool and stays visible only when showDebugInfo is on.
      if( !Parameters.values.showDebugInfo ) {
        levelUp.gameObject.SetActive( false );
      }

      OpenStyle( StyleSheet.WindowTabs );
      // Tab indices follow this call order: roles 0, talents 1, advanced 2. openOnTab relies on
      // these indices, so reordering these calls changes which panel OpenOnAdvanced opens.
      tabs
        .AddTextTab( SS.Get( "roles" ), roles.rectTransform )
        .AddTextTab( SS.Get( "talents" ), talents.rectTransform )
        .AddTextTab( SS.Get( "advanced" ), advanced.rectTransform );
      CloseStyle();
      tabs.SelectTab( 0 );

      // The parent transform must carry an ObjectWindow. When that window raises
      // Events.OpenOnAdvanced, OpenOnAdvanced records tab 2 for the next member shown.
      rectTransform.parent.GetComponent<ObjectWindow>().RegisterDo(this, Events.OpenOnAdvanced, OpenOnAdvanced);
    }

    public override void Style() {

      base.Style();
    }

    /// <summary>
    /// Objects without staff data hide the component. For staff, model values are copied into
    /// locals before the render closure runs, so the closure reads only these snapshots and the
    /// component's own fields.
    /// </summary>
    public void UpdateValues( ObjectData cachedObject ) {
      if (cachedObject.staff != null) {

        bool resetTab = false;
        // Casting to object forces a reference comparison. The tab therefore resets only when a
        // different object arrives, not when the same member is refreshed.
        if ((object)currentStaffMember != cachedObject ) {
          resetTab = true;
          currentStaffMember = cachedObject;
        }

        // For each talent name, the base value, the bonus and the bonus note are gathered. The bar
        // later shows base plus bonus.
        Dictionary<string, int> talentValues = new Dictionary<string, int>();
        Dictionary<string, int> talentBonuses = new Dictionary<string, int>();
        Dictionary<string, string> bonusNotes = new Dictionary<string, string>(); 

        foreach( var talentName in currentStaffMember.staff.talents.Keys ) {
          talentValues[ talentName ] = currentStaffMember.staff.talents[ talentName ];
          talentBonuses[talentName] = currentStaffMember.staff.GetTalentBonus(talentName);
          bonusNotes[talentName] = currentStaffMember.staff.GetTalentBonusNotes(talentName);
        }

        List<string> talentNamesSorted = new List<string>(talentValues.Keys);
        // Talents are ordered by StaffDesign.OrderOfTalents. Every talent name must have an entry
        // there, or the lookup throws.
        talentNamesSorted.Sort( ( a, b ) => { return StaffDesign.OrderOfTalents[ a ].CompareTo( StaffDesign.OrderOfTalents[ b ] ); } );

        Dictionary<string, int> skillValues = new Dictionary<string, int>();
        Dictionary<string, int> skillPriorities = new Dictionary<string, int>();
        Dictionary<string, string> skillTooltips = new Dictionary<string, string>();

        // Skills are driven by the priorities keys, so every name with a priority must also exist
        // in skills. Each tooltip is built here, after the talent dictionaries are already filled.
        foreach( var skillName in cachedObject.staff.priorities.Keys ) {
          skillValues[ skillName ] = cachedObject.staff.skills[ skillName ];
          skillPriorities[ skillName ] = cachedObject.staff.priorities[ skillName ];
          skillTooltips[ skillName ] = StaffDesign.GetSkillTooltip( skillName, skillValues, talentValues, talentBonuses, cachedObject );
        }

        // skillNamesSorted is a field that is given a new list on each update, so it always holds
        // only the current member's skills.
        skillNamesSorted = new List<string>( skillValues.Keys );

        skillNamesSorted.Sort( ( a, b ) => { return StaffDesign.OrderOfSkills[ a ].CompareTo(StaffDesign.OrderOfSkills[b]); });
        List<string> skillNamesForRender = skillNamesSorted;

        zoneButton.SetStaffObject(cachedObject);
        
        string itemString = currentStaffMember.staff.GetCurrentlyString();
        string staffName = currentStaffMember.name;

        bool hasTask = false;
        // The cancel button is shown only when the member has a task finder with a current task.
        if (currentStaffMember.taskfinder != null && currentStaffMember.taskfinder.currentTask != null) {
          hasTask = true;
        }
        int salary = cachedObject.staff.salary;
        taskFilterGrid.SetupForStaff(currentStaffMember);

        // The accessory grid is filled only when the model has accessories. Otherwise its parts
        // are hidden in the render closure.
        if (ModelThread.model.IsAccessoriesPresent()) {
          accessoryGrid.SetupForStaff(currentStaffMember);
        }

        RenderThread.Do(id, () => {

          // The pending tab is applied only for a newly shown member and then cleared, so later
          // members open on roles.
          if (resetTab)
          {
            tabs.SelectTab(openOnTab);
            openOnTab = 0;
          }


          gameObject.SetActive(true);

          // Bars are pooled. The loop runs to the larger of the talent count and the bar count,
          // creates missing bars and hides spare ones. For example, 5 talents with 7 existing bars
          // updates bars 0 to 4 and hides bars 5 and 6; bars are never removed.
          for( int i = 0; i < Mathf.Max( talentNamesSorted.Count, talentBars.Count ); ++i ) {
            if( talentNamesSorted.Count > i ) {
              if( talentBars.Count <= i ) {
                // The three styles wrap only the new bar's creation and are closed again right
                // after it.
                OpenStyle( StyleSheet.Global );
                OpenStyle( StyleSheet.GameUI );
                OpenStyle( StyleSheet.TalentBar );
                
                talentsContainer
                  .Add<SkillBar>( out SkillBar skillBar )
                  .Max( 10 )
                  .Finish();

                talentBars.Add( skillBar );

                CloseStyle();
                CloseStyle();
                CloseStyle();
              }

              talentBars[ i ].gameObject.SetActive( true );

              string name = talentNamesSorted[ i ];

              // The bar value is base plus bonus, and the bonus is also passed on its own. Every
              // talent tooltip is formatted with the staff name and the speed derived from fitness
              // plus its bonus, so a fitness entry must exist. The bonus note is appended to the
              // tooltip.
              talentBars[ i ]
                .Value( talentValues[ name ] + talentBonuses[name], talentBonuses[name] )
                .Label( SS.Get( name ) )
                .Tooltip( SS.Get( name + ".tooltip", 
                  staffName, 
                  StaffDesign.CalculateFitnessSpeed( talentValues[ "fitness" ] + talentBonuses["fitness"] ).ToPercent() ) + bonusNotes[name]);

            } else {
              talentBars[ i ].gameObject.SetActive( false );
            }
          }

          // This uses the same pooling as the talent bars, in skillBarContainer. Each toggle also
          // receives the member, the skill's priority and the skill name.
          for( int i = 0; i < Mathf.Max( skillNamesForRender.Count, skillBars.Count ); ++i ) {
            if( skillNamesForRender.Count > i ) {
              if( skillBars.Count <= i ) {
                OpenStyle( StyleSheet.Global );
                OpenStyle( StyleSheet.GameUI );
                OpenStyle( StyleSheet.SkillBar );

                skillBarContainer
                  .Add<ToggleSkillBar>( out ToggleSkillBar skillBar )
                  .Max( 10 )
                  .Finish();

                skillBars.Add( skillBar );

                CloseStyle();
                CloseStyle();
                CloseStyle();
              }

              skillBars[ i ].gameObject.SetActive( true );

              string name = skillNamesForRender[ i ];

              skillBars[i]
                .Value(skillValues[name])
                .Label(SS.Get(name))
                .SetupToggle(cachedObject, skillPriorities[ name ], name )
                .Tooltip(skillTooltips[name]);

            } else {
              skillBars[ i ].gameObject.SetActive( false );
            }
          }

          // The salary text puts the money string before the per-day suffix.
          salaryText.Text( "{0}{1}".Insert( salary.GetMoneyString( 1 ), SS.Get( "perDay" ) ) );
          itemText.Text( itemString );
          cancelButton.gameObject.SetActive( hasTask );

          // When accessories are absent, the accessory title, underline and grid are hidden.
          if( !ModelThread.model.IsAccessoriesPresent() ) {
            accessoryTitle.gameObject.SetActive( false );
            accessoryUnderline.gameObject.SetActive( false );
            accessoryGrid.gameObject.SetActive( false );
          }
        } );

      } else {
        // Objects that are not staff hide the whole component, keyed by the same id.
        RenderThread.Do( id, () => {
          gameObject.SetActive( false );
        } );
      }
    }

    /// <summary>
    /// Firing asks for confirmation first. The model thread checks that a member is set, and the
    /// render thread builds the dialog. Only the dialog's fire button queues the actual changes
    /// back on the model thread.
    /// </summary>
    void Fire() {
      ModelThread.Do( () => {
        if( currentStaffMember != null ) {
          // The member is captured locally, so the dialog still acts on it even if the field
          // changes, or PostDismiss clears it, before the player answers.
          ObjectData localCache = currentStaffMember;
          RenderThread.Do(() => { 
            UIKit.OpenStyle( StyleSheet.Global );
            UIKit.OpenStyle( StyleSheet.MainMenu );
            UIKit.OpenStyle( StyleSheet.ConfirmationDialog );

            Backbone.instance.gameUI.Add(out Backbone.instance.gameUI.dialog)
              .Title(SS.Get("confirmFireTitle"))
              .Text(SS.Get("confirmFireText"))
              .FlatTextButton(SS.Get("cancel"), null, false)
              .FlatTextButton(SS.Get("fire"), () => { ModelThread.Do(() =>
                        {
                          // The fire sequence runs in this order: experience is cleared, any
                          // pending level-up message is removed and the rehire tick is set. Then
                          // the task item and accessory are returned, and finally the object is
                          // removed from the world and from the staff manager.
                          localCache.staff.experience = 0f;
                          localCache.model.playerData.logManager.RemoveLevelUpMessage(localCache);
                          // The member becomes available again after the fire period. For example,
                          // at tick 1000 with a period of 500, availableAgainOnTick is 1500.
                          localCache.staff.availableAgainOnTick = ModelThread.model.gameParameters.GetFirePeriod() + ModelThread.model.tickNumber;

                          ItemData.ReturnItemOfClass(localCache, "taskItem");
                          ItemData.ReturnItemOfClass(localCache, "accessory");

                          localCache.RemoveFromGameWorld(true);
                          localCache.model.playerData.staffManager.RemoveStaff(localCache);
                        });

                        // This runs right after the model work is queued, not after that work
                        // finishes, so the dialog reference is cleared at once.
                        Backbone.instance.gameUI.dialog = null;
                      }, true)
              .Finish();
            UIKit.CloseStyle();
            UIKit.CloseStyle();
            UIKit.CloseStyle();

            UITransitions.FadeIn( Backbone.instance.gameUI.dialog.gameObject );
          } );
        }
      } );
    }

    /// <summary>
    /// Unassigns the current task and then returns the member's task item, both on the model
    /// thread. It does nothing when no member is set.
    /// </summary>
    void CancelTask() {
      ModelThread.Do( () => {
        if( currentStaffMember != null ) {
          currentStaffMember.taskfinder.TryUnassignTask();
          ItemData.ReturnItemOfClass(currentStaffMember, "taskItem");
        }
      } );
    }

    /// <summary>
    /// This debug action asks the member to produce a level-up message unless one already exists.
    /// </summary>
    void LevelUp() {
      ModelThread.Do( () => {

        if(null != currentStaffMember) {
          currentStaffMember.staff.GenerateLevelUpMessageIfNotAlready();
        }
      } );
    }

    /// <summary>
    /// The member is cleared on the model thread, so the change is ordered with the queued handlers
    /// that read it. Those handlers then see null and skip.
    /// </summary>
    public void PostDismiss() {
      ModelThread.Do( () => { currentStaffMember = null; } );
    }

    /// <summary>
    /// This only records the tab; UpdateValues applies it when the next different member is shown.
    /// </summary>
    void OpenOnAdvanced()
    {
      openOnTab = 2;
    }

  }
}
