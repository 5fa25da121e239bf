/*
 * Decides which information bubbles float above an aquarium tank and builds each bubble's icon,
 * text and tooltip. EvaluateRequiredBubbles first reads the model: the tank's system pool and
 * node, the health of hosted animals, the water, temperature and pH needs of each hosted animal,
 * the lighting, aquascaping and point sums. It keeps these results in local flags. It then hands
 * one closure to RenderThread.Do, which compares those flags with the current mouse tool and the
 * bubble manager's display switches. For each bubble type the closure either calls an Add method,
 * if the key is absent from infoBubbleByKey, or asks the manager to remove that type. The Add
 * methods register delegates that read live model values each time the bubble is drawn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InfoBubbleComponents
{
  /// <summary>
  /// Bubble component for objects with the tank spec. It shares the infoBubbleByKey registry with
  /// its base class, so a bubble key present in that dictionary means the bubble already exists and
  /// is not rebuilt.
  /// </summary>
  public class Tank : AbstractInfoBubbleComponent
  {

    // Public Static Constant Variables
    public static string specName = "tank"; // name in objectdatabase
    /// <summary>
    /// RGBA hex string passed to SetColor to mark a value that falls short of what is needed.
    /// </summary>
    public const string badColor = "FF614CFF"; // Red like color
    /// <summary>
    /// RGBA hex string passed to SetColor when a value meets or exactly matches its target.
    /// </summary>
    public const string goodColor = "9DE8B0FF"; // Green like color

    /// <summary>
    /// Passes the shared bubble dictionary and the manager straight to the base. Every Add method
    /// writes into that dictionary, and every removal goes through the manager.
    /// </summary>
    public Tank( Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager ) : base( infoBubbleByKey, manager )
    {
    }

    // Main Method
    public override void EvaluateRequiredBubbles( ObjectData cachedObject )
    {
      // The pool and node are fetched once here so that the loop below and the captured flags work
      // from one snapshot of the tank's system.
      SystemPool pool = cachedObject.model.systemManager.GetPoolByNodeObject( cachedObject );
      SystemNode node = cachedObject.model.systemManager.GetNode( cachedObject );
      // Strictly greater, so a node with biosize 100 and volume 100 is not over capacity, but 120
      // against 100 is.
      bool overCapacity = node.biosize > node.volume;
      // A value of -1 is excluded later by the mood check, so it never produces a health bubble.
      int lowestHealth = cachedObject.hosting.GetLowestHealth();

      // Each flag latches: once any hosted animal sets it, the leading !flag test skips that check
      // for the remaining animals.
      bool lowWaterQuality = false, lowHeating = false, lowChilling = false,
        lowAcid = false, lowAlkaline = false, tooMuchAcid = false, tooMuchAlkaline = false;

      foreach ( ObjectData objectDataFromcachedObject in cachedObject.hosting.GetObjectsHostedOnMe() )
      {
        if ( objectDataFromcachedObject.animal != null )
        {
          AnimalStats animalStats = objectDataFromcachedObject.animal.GetAnimalStats();
          // The pool quality is rounded before it is compared, so 59.6 counts as 60 and meets a
          // requirement of 60, while 59.4 rounds to 59 and falls short.
          if ( !lowWaterQuality && Mathf.RoundToInt( pool.currentWaterQuality ) < objectDataFromcachedObject.animal.GetRequiredWaterQuality() )
          {
            lowWaterQuality = true;
          }

          // Heating counts as short whenever heatChill is below the pool volume: heatChill 80 with
          // volume 100 sets lowHeating for any tropical animal.
          if ( !lowHeating && objectDataFromcachedObject.animal.IsTropical() && pool.heatChill < pool.volume )
          {
            lowHeating = true;
          }
          // Chilling is stored as negative heatChill, so heatChill -150 with volume 100 gives 150,
          // which is not below 100 and leaves lowChilling false.
          if ( !lowChilling && objectDataFromcachedObject.animal.IsColdwater() && -pool.heatChill < pool.volume )
          {
            lowChilling = true;
          }

          // Animals without pH stats skip all four pH flags.
          if ( animalStats.ph != null )
          {
            // Set when the pH need is unmet for an animal that accepts Neutral but not Acidic. It
            // is checked first, so it has priority over the other three flags.
            if ( !tooMuchAcid && !animalStats.ph.IsFullyMet( objectDataFromcachedObject ) &&
            animalStats.ph.canLiveIn.Contains( AnimalStats.Ph.Neutral ) &&
            !animalStats.ph.canLiveIn.Contains( AnimalStats.Ph.Acidic ) )
            {
              tooMuchAcid = true;
            }

            // Only considered while tooMuchAcid is still false. The flags accumulate across
            // animals, so this guard only sees the animals handled so far, not later ones.
            if ( !tooMuchAlkaline && !tooMuchAcid && !animalStats.ph.IsFullyMet( objectDataFromcachedObject ) &&
            animalStats.ph.canLiveIn.Contains( AnimalStats.Ph.Neutral ) &&
            !animalStats.ph.canLiveIn.Contains( AnimalStats.Ph.Alkaline ) )
            {
              tooMuchAlkaline = true;
            }

            // lowAcid and lowAlkaline need both too-much flags to be false at that point in the
            // loop. The order of hosted objects therefore matters: an animal that sets lowAcid
            // before a later animal sets tooMuchAcid leaves both flags true.
            if ( !lowAcid && !tooMuchAcid && !tooMuchAlkaline && !animalStats.ph.IsFullyMet( objectDataFromcachedObject ) &&
            animalStats.ph.canLiveIn.Contains( AnimalStats.Ph.Acidic ) )
            {
              lowAcid = true;
            }

            if ( !lowAlkaline && !tooMuchAcid && !tooMuchAlkaline && !animalStats.ph.IsFullyMet( objectDataFromcachedObject ) &&
          animalStats.ph.canLiveIn.Contains( AnimalStats.Ph.Alkaline ) )
            {
              lowAlkaline = true;
            }
          }

        }
      }

      // Read here, outside the render closure, so the closure uses a captured bool instead of
      // querying the tank again.
      bool lowLighting = !cachedObject.tank.IsSufficientlyLit();

      cachedObject.tank.IsAquascapingSatisfied( TankData.CountLikesPlant, TankData.CountHowManyPlant );
      cachedObject.tank.IsAquascapingSatisfied( TankData.CountLikesRock, TankData.CountHowManyRock );
      cachedObject.tank.IsAquascapingSatisfied( TankData.CountLikesCave, TankData.CountHowManyCave );

      // Maps each aquascaping bubble type to true when that requirement is unmet; the render
      // closure reads this by type key.
      Dictionary<string, bool> aquascapingDataValues = new Dictionary<string, bool>();

      foreach ( AquascapingDataSet aquascapingDataSet in Type.aquascapingDataSets )
      {
        // A data set whose DLC is not present is stored as false. Its bubble can then appear only
        // through the held-tool branch in the closure.
        if ( ModelThread.model.IsDLCPresent( aquascapingDataSet.dlc ) )
        {
          aquascapingDataValues[aquascapingDataSet.type] = !cachedObject.tank.IsAquascapingSatisfied( aquascapingDataSet.GetReq, aquascapingDataSet.GetHowMany );
        }
        else
        {
          aquascapingDataValues[aquascapingDataSet.type] = false;
        }
      }

      HashSet<string> foodTypeSet = new HashSet<string>();
      HashSet<string> evaluatedTypeSet = new HashSet<string>();

      foreach ( ObjectData objectDataFromcachedObject in cachedObject.hosting.GetObjectsHostedOnMe() )
      {
        if ( objectDataFromcachedObject.animal != null )
        {
          string foodType = objectDataFromcachedObject.animal.GetFoodType();

          if ( foodType != null )
          {
            if ( !evaluatedTypeSet.Contains( foodType ) )
            {
              evaluatedTypeSet.Add( foodType );
              foodTypeSet.Add( foodType );
              // if it already works, no reason to consider the possibilites
              foreach ( ObjectData food in cachedObject.model.CycleObjectsByHasSpec( "itemBox" ) )
              {
                if ( ItemData.DoesHostHaveItem( food, foodType ) && food.inGameWorld )
                {
                  foodTypeSet.Remove( foodType );
                  break;
                }
              }
            }
          }
        }
      }

      // A missing point generator gives null, which leaves showPoints false.
      PointValueSet pointValueSet = cachedObject.pointGenerator != null ? cachedObject.pointGenerator.GetPointSums() : null;
      bool showPoints = false;
      if ( pointValueSet != null )
      {
        // One positive sum of any point type is enough to show points; zero or negative sums alone
        // are not.
        foreach ( float value in pointValueSet.Values )
        {
          if ( value > 0 )
          {
            showPoints = true;
            break;
          }
        }
      }

      // Everything below runs inside RenderThread.Do and relies only on the locals computed above
      // plus the tool and UI state at the moment it runs.
      RenderThread.Do( () =>
      {
        // Check capcaity 
        if ( ( !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff &&
         (
           ToolSpecSatisfies(
             spec => spec.animal != null && spec.immobile == null
           )
         )
         ) || overCapacity || Backbone.instance.worldUI.infoBubbleManager.sizeBubblesAlwaysOn )
        {
          // Add only when the key is absent, so an existing bubble keeps its delegates. The else
          // branch uses the same 0.3f argument as every other removal in this closure.
          if ( !infoBubbleByKey.ContainsKey( Type.Capacity ) )
          {
            // overCapacity and sizeBubblesAlwaysOn show this bubble even when warningsAlwaysOff is
            // set. The held-spec test covers only mobile animals, meaning animal present and
            // immobile null.
            AddCapacity();
          }
        }
        else
        {
          manager.RemoveType( Type.Capacity, 0.3f );
        }

        // Check land capacity
        // should never normally be both land and swimming .. is fine though
        if ( ModelThread.model.IsDLCPresent( ModInfo.DLCTagFreshwaterFrenzy ) && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff &&
          ( ToolSpecSatisfies(
              spec =>
              {
                // The predicate gets only an ObjectSpec, so animal stats are fetched through the
                // spec's event getter rather than from a live object.
                AnimalStats animalStats = spec.Get<AnimalStats>( Events.GetAnimalStats );
                return animalStats != null && animalStats.occupiesLand != null;
              }
            )
            || Backbone.instance.worldUI.infoBubbleManager.sizeBubblesAlwaysOn ) &&
          cachedObject.GetSpec().tank.GetLandCapacity( ModelThread.model ) > 0 )
        {
          // Four things must hold together: the DLC is present, warnings are not forced off,
          // either the held spec occupies land or size bubbles are always on, and the tank spec
          // has positive land capacity.
          if ( !infoBubbleByKey.ContainsKey( Type.LandCapacity ) )
          {
            AddLand();
          }
        }
        else
        {
          manager.RemoveType( Type.LandCapacity, 0.3f );
        }

        // Check for mechanical filtration, this can happen from addition of airstones etc
        if ( ToolSpecSatisfies( spec => spec.chemistry != null && spec.chemistry.mechanical != 0 ) )
        {
          // Shown only while the held spec's chemistry has a nonzero mechanical value; negative
          // values count too. The tank's own state never triggers it.
          if ( !infoBubbleByKey.ContainsKey( Type.Mechanical ) )
          {
            AddMechanical();
          }
        }
        else
        {
          manager.RemoveType( Type.Mechanical, 0.3f );
        }

        // Check for skimming filtration, this can happen from addition of filters
        if ( ToolSpecSatisfies( spec => spec.chemistry != null && spec.chemistry.skimming != 0 ) )
        {
          // Same rule as mechanical, keyed on the held spec's skimming value.
          if ( !infoBubbleByKey.ContainsKey( Type.Skimming ) )
          {
            AddSkimming();
          }
        }
        else
        {
          manager.RemoveType( Type.Skimming, 0.3f );
        }

        // Check for reaction of nitrates using denitrators, this can happen from addition of denitrator
        if ( ToolSpecSatisfies( spec => spec.chemistry != null && spec.chemistry.nitrateReacting != 0 ) )
        {
          // Same rule, keyed on the held spec's nitrateReacting value.
          if ( !infoBubbleByKey.ContainsKey( Type.NitrateReacting ) )
          {
            AddNitrateReacting();
          }
        }
        else
        {
          manager.RemoveType( Type.NitrateReacting, 0.3f );
        }

        // Check for reaction of pathogens using UV, this can happen from addition of filters
        if ( ToolSpecSatisfies( spec => spec.chemistry != null && spec.chemistry.uvSterilising != 0 ) )
        {
          // Same rule, keyed on the held spec's uvSterilising value.
          if ( !infoBubbleByKey.ContainsKey( Type.UV ) )
          {
            AddUV();
          }
        }
        else
        {
          manager.RemoveType( Type.UV, 0.3f );
        }

        // Check health
        if ( lowestHealth != -1 && lowestHealth < Parameters.values.showMoodBubbleThreshold )
        {
          // Shown when some hosted animal's health is below the configured threshold. It does not
          // depend on the tool or the warnings switch.
          if ( !infoBubbleByKey.ContainsKey( Type.Mood ) )
          {
            AddMood();
          }
        }
        else
        {
          manager.RemoveType( Type.Mood, 0.3f );
        }

        // Check water quality
        // should never normally be both bubbles .. is fine though
        if ( lowWaterQuality && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff &&
          ( ToolIsNoTool() ||
          ToolSpecSatisfies(
              spec => spec.chemistry != null
            )
          ) )
        {
          // Here the tool test is parenthesised, so warningsAlwaysOff suppresses both the no-tool
          // case and the chemistry-tool case.
          if ( !infoBubbleByKey.ContainsKey( Type.WaterQuality ) )
          {
            AddWaterQuality();
          }
        }
        else
        {

          manager.RemoveType( Type.WaterQuality, 0.3f );
        }

        // Check heating
        if ( lowHeating && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() ||
        ToolSpecSatisfies( spec => ( spec.chemistry != null && spec.chemistry.heating != 0 ) ) )
        {
          if ( !infoBubbleByKey.ContainsKey( Type.Heating ) )
          {
            // && binds tighter than ||, so this shows either when heating is short with no tool
            // and warnings on, or whenever the held spec has nonzero heating, whatever the flags
            // say.
            AddHeating();
          }
        }
        else
        {
          manager.RemoveType( Type.Heating, 0.3f );
        }
        // Check chilling
        if ( lowChilling && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() ||
        ToolSpecSatisfies( spec => ( spec.chemistry != null && spec.chemistry.chilling != 0 ) ) )
        {
          if ( !infoBubbleByKey.ContainsKey( Type.Chilling ) )
          {
            // Same grouping as heating: a held spec with nonzero chilling shows the bubble
            // regardless of lowChilling or warningsAlwaysOff.
            AddChilling();
          }
        }
        else
        {
          manager.RemoveType( Type.Chilling, 0.3f );
        }

        // Check acidic requirement
        // should never normally be both bubbles .. is fine though

        if ( lowAcid && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() ||
        ToolSpecSatisfies( spec => spec.chemistry != null && spec.chemistry.GetAcid( ModelThread.model ) > 0 ) )
        {
          if ( !infoBubbleByKey.ContainsKey( Type.LowAcid ) )
          {
            // lowAcid is captured when the bubble is built and sets its text colour. Because an
            // existing bubble is not rebuilt, the captured value holds until the bubble is
            // removed.
            AddAcid( lowAcid );
          }
        }
        else
        {
          manager.RemoveType( Type.LowAcid, 0.3f );
        }

        if ( tooMuchAcid && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff &&
          ( ToolIsNoTool() ||
          ToolIsTool( DeleteTool.instance ) ||
          ToolIsTool( MoveTool.instance ) ) )
        {
          if ( !infoBubbleByKey.ContainsKey( Type.TooMuchAcid ) )
          {
            // Unlike the low-acid bubble, this one appears only with no tool, the delete tool or
            // the move tool, and a held spec cannot trigger it.
            AddTooMuchAcid();
          }
        }
        else
        {
          manager.RemoveType( Type.TooMuchAcid, 0.3f );
        }


        if ( lowAlkaline && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() ||
        ToolSpecSatisfies( spec => spec.chemistry != null && spec.chemistry.GetAlkaline( ModelThread.model ) > 0 ) )
        {
          if ( !infoBubbleByKey.ContainsKey( Type.LowAlkaline ) )
          {
            // Mirrors the acid branch for alkaline: a held spec with positive GetAlkaline forces
            // the bubble, and lowAlkaline is captured for its colour.
            AddAlkaline( lowAlkaline );
          }
        }
        else
        {
          manager.RemoveType( Type.LowAlkaline, 0.3f );
        }

        if ( tooMuchAlkaline && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff &&
          ( ToolIsNoTool() ||
          ToolIsTool( DeleteTool.instance ) ||
          ToolIsTool( MoveTool.instance ) ) )
        {
          if ( !infoBubbleByKey.ContainsKey( Type.TooMuchAlkaline ) )
          {
            // Same tool rule as tooMuchAcid: no tool, delete or move.
            AddTooMuchAlkaline();
          }
        }
        else
        {
          manager.RemoveType( Type.TooMuchAlkaline, 0.3f );
        }

        // Check lighting

        if ( lowLighting && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool() ||
        ToolSpecSatisfies( spec => spec.chemistry != null && spec.chemistry.light != 0 ) )
        {
          if ( !infoBubbleByKey.ContainsKey( Type.Lighting ) )
          {
            // A held spec with nonzero light shows this regardless of lowLighting or
            // warningsAlwaysOff.
            AddLighting();
          }
        }
        else
        {
          manager.RemoveType( Type.Lighting, 0.3f );
        }

        // Check aquascaping
        foreach ( var aquascapingDataSet in Type.aquascapingDataSets )
        {
          if ( aquascapingDataValues[aquascapingDataSet.type] && !Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool()
              || ToolSpecSatisfies( spec => aquascapingDataSet.GetHowMany( spec.Get<AnimalStats>( Events.GetAnimalStats ), null ) > 0 ) )
          {
            // The held-spec test passes the spec's animal stats and a null object to GetHowMany,
            // so a held animal that wants any of this item shows the bubble. Each loop iteration
            // captures its own data set in the lambda.
            if ( !infoBubbleByKey.ContainsKey( aquascapingDataSet.type ) )
            {
              AddAquascaping( aquascapingDataSet.type, aquascapingDataSet.GetReq, aquascapingDataSet.GetHowMany );
            }
          }
          else
          {
            manager.RemoveType( aquascapingDataSet.type, 0.3f );
          }
        }

        // Show net point bubble
        if ( showPoints &&
          ( ToolHasSpec( "animal" ) || Backbone.instance.worldUI.infoBubbleManager.pointBubblesAlwaysOn ) )
        {
          // Needs a positive point sum and either a held animal spec or the always-on switch.
          if ( !infoBubbleByKey.ContainsKey( Type.Points ) )
          {
            AddPoints();
          }
        }
        else
        {
          manager.RemoveType( Type.Points, 0.3f );
        }

        // Show View Rate Bubble.

        if ( Backbone.instance.worldUI.infoBubbleManager.viewRateOn )
        {
          if ( !infoBubbleByKey.ContainsKey( Type.ViewRate ) )
          {
            // Controlled only by the viewRateOn switch, with no dependence on the tool or the
            // tank's state.
            AddViewRate();
          }
        }
        else
        {
          manager.RemoveType( Type.ViewRate, 0.3f );
        }
      } );
    }

    /// <summary>
    /// Compares against the NoTool singleton by reference; the same applies to ToolIsTool.
    /// </summary>
    static bool ToolIsNoTool()
    {
      return Backbone.instance.control.currentTool == NoTool.instance;
    }

    static bool ToolIsTool( MouseTool tool )
    {
      return Backbone.instance.control.currentTool == tool;
    }

    bool ToolHasSpec( string specName )
    {

      // Checks the place tool's spec, the carry tool's spec, or the pipe connector's current
      // object, in that order. For the pipe connector, a null current object gives false.
      return ( Backbone.instance.control.currentTool == PlaceTool.instance &&
      PlaceTool.instance.CurrentSpecHasSpec( specName ) ) ||
      ( Backbone.instance.control.currentTool == CarryTool.instance &&
         CarryTool.instance.CurrentSpecHasSpec( specName ) ) ||
      ( Backbone.instance.control.currentTool == PipeConnectorTool.instance &&
         PipeConnectorTool.instance.currentObject != null &&
         PipeConnectorTool.instance.currentObject.HasSpec( specName ) ) ;
    }

    /// <summary>
    /// Runs the predicate against whatever spec the active tool holds. Only the place, carry and
    /// pipe connector tools are considered. A carry or pipe connector tool with no current object,
    /// or any other tool, returns false without calling the predicate.
    /// </summary>
    bool ToolSpecSatisfies( Func<ObjectSpec, bool> satisfies )
    {
      if ( Backbone.instance.control.currentTool == PlaceTool.instance )
      {
        return satisfies( PlaceTool.instance.currentSpec );
      }
      else if ( Backbone.instance.control.currentTool == CarryTool.instance && CarryTool.instance.currentObject != null )
      {
        return satisfies( CarryTool.instance.currentObject.GetSpec() );
      }
      else
      {
        return Backbone.instance.control.currentTool == PipeConnectorTool.instance && PipeConnectorTool.instance.currentObject != null
        &&
        satisfies( PipeConnectorTool.instance.currentObject.GetSpec() );
      }
    }

    void AddCapacity()
    {
      // The text is green only when biosize exactly equals the tank volume, for example "100 /
      // 100". Any other value, over or under, uses the default colour.
      infoBubbleByKey[Type.Capacity] = manager.GetInfoBubble( Type.Capacity ).SetGetIcon( objectData => "size_o" )
        .SetGetText( objectData =>
          {
            try
            {
              // GetNode may fail for a tank being removed. The catch logs the error with the
              // original exception inside it and returns an empty string instead of throwing out
              // of the text delegate.
              SystemNode node = ModelThread.model.systemManager.GetNode( objectData );
              if ( node.biosize == objectData.tank.GetVolume() )
              {
                return "{0} / {1}".Insert( node.biosize.ToString( "0" ), node.volume.ToString( "0" ) ).SetColor( goodColor );
              }
              return "{0} / {1}".Insert( node.biosize.ToString( "0" ), node.volume.ToString( "0" ) );

            }
            catch ( Exception e )
            {
              Debug.LogException( new Exception( "Tank did not seem to have a system node. Multithread error on removal?", e ) );
              return string.Empty;
            }
          }
        )
        .SetGetTooltip( objectData => SS.Get( "capacityHover", objectData.tank.GetVolume() ) );
    }

    void AddLand()
    {
      infoBubbleByKey[Type.LandCapacity] = manager.GetInfoBubble( Type.LandCapacity ).SetGetIcon( objectData => "land_o" )
        .SetGetText( objectData =>
          {
            // Total land is the sum of occupiesLand.value over hosted objects. Children without
            // animal stats or a land value add 0.
            int totalCapacity = objectData.GetSpec().tank.GetLandCapacity( objectData.model );
            int totalLand = objectData.hosting.GetObjectsHostedOnMe()
              .Sum(
                child =>
                {
                  AnimalStats animalStats = child.Get<AnimalStats>(Events.GetAnimalStats);
                  return animalStats != null && animalStats.occupiesLand != null ? animalStats.occupiesLand.value : 0;
                }
              );

            // Green only on an exact match. For example 3 land used of 3 is green, while 2 of 3 or
            // 4 of 3 stays default.
            if ( totalLand == totalCapacity )
            {
              return "{0} / {1}".Insert( totalLand, totalCapacity ).SetColor( goodColor );
            }
            else
            {
              return "{0} / {1}".Insert( totalLand, totalCapacity );
            }
          }
        )
        .SetGetTooltip( objectData =>
          {
            // The tooltip repeats the sum rather than sharing it with the text delegate, so each
            // call reads the current hosted objects.
            int totalCapacity = objectData.GetSpec().tank.GetLandCapacity( objectData.model );
            int totalLand = objectData.hosting.GetObjectsHostedOnMe()
              .Sum(
                child =>
                {
                  AnimalStats animalStats = child.Get<AnimalStats>(Events.GetAnimalStats);
                  return animalStats != null && animalStats.occupiesLand != null ? animalStats.occupiesLand.value : 0;
                }
              );
            return SS.Get( "landBubbleTooltip", totalCapacity, totalLand );
          }
        );
    }

    void AddMechanical()
    {
      // The value is read from the pool on every draw and formatted with "0", so 12.6 displays as
      // 13.
      infoBubbleByKey[Type.Mechanical] = manager
        .GetInfoBubble( Type.Mechanical )
        .SetGetIcon( objectData => "mechanical_o" )
        .SetGetText( objectData => ModelThread.model.systemManager.GetPoolByNodeObject( objectData ).mechanical.ToString( "0" ) );
    }

    void AddSkimming()
    {
      // Same pattern as mechanical, reading the pool's skimming value.
      infoBubbleByKey[Type.Skimming] = manager
        .GetInfoBubble( Type.Skimming )
        .SetGetIcon( objectData => "skimming_o" )
        .SetGetText( objectData => ModelThread.model.systemManager.GetPoolByNodeObject( objectData ).skimming.ToString( "0" ) );
    }

    void AddNitrateReacting()
    {
      // Same pattern, reading the pool's nitrateReacting value.
      infoBubbleByKey[Type.NitrateReacting] = manager
        .GetInfoBubble( Type.NitrateReacting )
        .SetGetIcon( objectData => "nitrateReacting_o" )
        .SetGetText( objectData => ModelThread.model.systemManager.GetPoolByNodeObject( objectData ).nitrateReacting.ToString( "0" ) );
    }

    void AddUV()
    {
      // Same pattern, reading the pool's uvSterilising value.
      infoBubbleByKey[Type.UV] = manager
        .GetInfoBubble( Type.UV )
        .SetGetIcon( objectData => "uvSterilising_o" )
        .SetGetText( objectData => ModelThread.model.systemManager.GetPoolByNodeObject( objectData ).uvSterilising.ToString( "0" ) );
    }

    void AddMood()
    {
      // The substitute delegate returns the hosted object with the lowest health. The later
      // delegates read objectData.animal and objectData.name, so they are written for that animal
      // rather than for the tank.
      infoBubbleByKey[Type.Mood] = manager
        .GetInfoBubble( Type.Mood )
        .SetGetSubstituteObject( objectData => objectData.hosting.GetLowestHealthObject() )
        .SetGetModel( objectData => objectData.specId )
        .SetGetIcon( objectData => "risk_of_death" )
        .SetGetIconAnchor( objectData => new[]
        {
          -0.05f,
          0.4f,
          0f,
          0.45f
        } )
        .SetGetTooltip( objectData => SS.Get( "lowHealthTooltip", objectData.name, objectData.animal.GetWorstProblem() ) )
        .SetOnClick( objectData =>
        {
          // Clicking opens the window for the object the delegate receives.
          Backbone.instance.gameUI.windowManager.OpenWindow( objectData );
        } );
    }
    void AddWaterQuality()
    {
      infoBubbleByKey[Type.WaterQuality] = manager.GetInfoBubble( Type.WaterQuality ).SetGetIcon( objectData => "water_o" )
        .SetGetText( objectData =>
        {
          // Despite its name, min ends up holding the highest required quality among hosted
          // animals. For requirements 40 and 70 it holds 70. It stays 0 if there are no animals.
          int min = 0;
          foreach ( ObjectData contentsData in objectData.hosting.GetObjectsHostedOnMe() )
          {
            if ( contentsData.animal != null )
            {
              min = Mathf.Max( contentsData.animal.GetRequiredWaterQuality(), min );
            }
          }
          // Always coloured bad, since the bubble only exists while some animal's requirement is
          // unmet; for example "55 / 70".
          return "{0} / {1}".Insert(
            ModelThread.model.systemManager.GetPoolByNodeObject( objectData ).currentWaterQuality, min
            ).SetColor( badColor );
        } )
        .SetGetTooltip( ( objectData ) => SS.Get( "lowWaterQuality" ) );
    }

    void AddHeating()
    {
      infoBubbleByKey[Type.Heating] = manager.GetInfoBubble( Type.Heating ).SetGetIcon( objectData => "heating_o" )
        .SetGetText( objectData =>
        {
          SystemPool systemPool = ModelThread.model.systemManager.GetPoolByNodeObject( objectData );

          // The same heatChill-below-volume test as the flag in EvaluateRequiredBubbles. Once the
          // pool catches up, the text turns green, for example "120 / 100".
          if ( systemPool.heatChill < systemPool.volume )
          {
            return "{0} / {1}".Insert( systemPool.heatChill.ToString( "0" ), systemPool.volume.ToString( "0" ) ).SetColor( badColor );
          }
          else
          {
            return "{0} / {1}".Insert( systemPool.heatChill.ToString( "0" ), systemPool.volume.ToString( "0" ) ).SetColor( goodColor );
          }
        } )
        .SetGetTooltip( ( objectData ) =>
          {
            SystemPool systemPool = ModelThread.model.systemManager.GetPoolByNodeObject( objectData );

            // The tooltip applies the same test so that it agrees with the text colour.
            if ( systemPool.heatChill < systemPool.volume )
            {
              return SS.Get( "lowHeating" );
            }
            else
            {
              return SS.Get( "heatingTooltip" );
            }
          }
        );
    }

    void AddChilling()
    {
      infoBubbleByKey[Type.Chilling] = manager.GetInfoBubble( Type.Chilling ).SetGetIcon( objectData => "chilling_o" )
        .SetGetText( objectData =>
        {
          SystemPool systemPool = ModelThread.model.systemManager.GetPoolByNodeObject( objectData );

          // Chilling is negative heatChill, so heatChill -80 with volume 100 shows "80 / 100" in
          // red.
          if ( -systemPool.heatChill < systemPool.volume )
          {
            return "{0} / {1}".Insert( ( -systemPool.heatChill ).ToString( "0" ), systemPool.volume.ToString( "0" ) ).SetColor( badColor );
          }
          else
          {
            return "{0} / {1}".Insert( ( -systemPool.heatChill ).ToString( "0" ), systemPool.volume.ToString( "0" ) ).SetColor( goodColor );
          }
        } )
        .SetGetTooltip( ( objectData ) =>
          {
            SystemPool systemPool = ModelThread.model.systemManager.GetPoolByNodeObject( objectData );

            if ( -systemPool.heatChill < systemPool.volume )
            {
              return SS.Get( "lowChilling" );
            }
            else
            {
              return SS.Get( "chillingTooltip" );
            }
          }
        );
    }

    void AddAcid( bool doesAnimalRequire )
    {
      infoBubbleByKey[Type.LowAcid] = manager.GetInfoBubble( Type.LowAcid ).SetGetIcon( objectData => "acid_o" )
        .SetGetText( objectData =>
        {
          // A missing node or pool returns null text instead of throwing.
          SystemNode node = objectData.model.systemManager.GetNode( objectData );
          if ( node == null ) return null;
          SystemPool systemPool = node.systemPool;
          if ( systemPool == null ) return null;
          // Negative phPower means acid, so its negation is clamped at 0 for display. With phPower
          // -30 and volume 100 the text is "30 / 100". It is green once acid reaches the volume or
          // when no animal required acid at build time.
          return "{0} / {1}".Insert( Mathf.Max( -systemPool.phPower, 0 ), systemPool.volume ).SetColor( -systemPool.phPower >= systemPool.volume || !doesAnimalRequire ? goodColor : badColor );
        } )
        .SetGetTooltip( ( objectData ) =>
          {
            SystemPool systemPool = ModelThread.model.systemManager.GetPoolByNodeObject( objectData );

            // The strict < here is the complement of the text's >= test, so the tooltip and the
            // colour switch at the same point.
            if ( -systemPool.phPower < systemPool.volume )
            {
              return SS.Get( "lowAcid" );
            }
            else
            {
              return SS.Get( "acidSticker" );
            }
          }
        );
    }

    void AddTooMuchAcid()
    {
      infoBubbleByKey[Type.TooMuchAcid] = manager.GetInfoBubble( Type.TooMuchAcid ).SetGetIcon( objectData => "neutral_o" )
        .SetGetText( objectData =>
        {
          SystemNode node = objectData.model.systemManager.GetNode( objectData );
          if ( node == null ) return null;
          SystemPool systemPool = node.systemPool;
          if ( systemPool == null ) return null;
          // Shows the same clamped acid amount as the low-acid bubble, but always in the bad
          // colour with the neutral icon.
          return "{0} / {1}".Insert( Mathf.Max( -systemPool.phPower, 0 ), systemPool.volume ).SetColor( badColor );
        } )
        .SetGetTooltip( ( objectData ) => SS.Get( "tooMuchAcidBubble" ) );
    }

    void AddAlkaline( bool doesAnimalRequire )
    {
      infoBubbleByKey[Type.LowAlkaline] = manager.GetInfoBubble( Type.LowAlkaline ).SetGetIcon( objectData => "alkaline_o" )
        .SetGetText( objectData =>
        {
          SystemNode node = objectData.model.systemManager.GetNode( objectData );
          if ( node == null ) return null;
          SystemPool systemPool = node.systemPool;
          if ( systemPool == null ) return null;
          // Positive phPower means alkaline. phPower 50 with volume 100 shows "50 / 100", and a
          // negative value shows 0.
          return "{0} / {1}".Insert( Mathf.Max( systemPool.phPower, 0 ), systemPool.volume ).SetColor( systemPool.phPower >= systemPool.volume || !doesAnimalRequire ? goodColor : badColor );
        } )
        .SetGetTooltip( ( objectData ) =>
          {
            SystemPool systemPool = ModelThread.model.systemManager.GetPoolByNodeObject( objectData );

            // Complements the text's >= test in the same way as the acid tooltip.
            if ( systemPool.phPower < systemPool.volume )
            {
              return SS.Get( "lowAlkaline" );
            }
            else
            {
              return SS.Get( "alkalineSticker" );
            }
          }
        );
    }
    void AddTooMuchAlkaline()
    {
      infoBubbleByKey[Type.TooMuchAlkaline] = manager.GetInfoBubble( Type.TooMuchAlkaline ).SetGetIcon( objectData => "neutral_o" )
        .SetGetText( objectData =>
        {
          SystemNode node = objectData.model.systemManager.GetNode( objectData );
          if ( node == null ) return null;
          SystemPool systemPool = node.systemPool;
          if ( systemPool == null ) return null;
          // The alkaline counterpart of the too-much-acid bubble: the same clamped value, always
          // in the bad colour.
          return "{0} / {1}".Insert( Mathf.Max( systemPool.phPower, 0 ), systemPool.volume ).SetColor( badColor );
        } )
        .SetGetTooltip( ( objectData ) => SS.Get( "tooMuchAlkalineBubble" ) );
    }

    void AddLighting()
    {
      infoBubbleByKey[Type.Lighting] = manager
        .GetInfoBubble( Type.Lighting )
        .SetGetIcon( objectData => "light_o" )
        .SetGetText( objectData =>
        {
          SystemNode systemNode = objectData.model.systemManager.GetNode( objectData );
          // The target is the highest lighting requirement the tank reports. Node light 40 against
          // 60 shows "40 / 60" in red.
          int needsLightMax = objectData.tank.HighestLightingReq();
          return "{0} / {1}".Insert( systemNode.light.ToString( "0" ),
                                     needsLightMax.ToString( "0" ) ).SetColor( systemNode.light < needsLightMax ? badColor : goodColor );
        } )
        .SetGetTooltip( objectData =>
        {
          SystemNode systemNode = objectData.model.systemManager.GetNode( objectData );
          int needsLightMax = objectData.tank.HighestLightingReq();
          // The tooltip uses the same strict comparison, so at exactly the requirement it gives
          // the normal lighting text.
          if ( systemNode.light < needsLightMax )
          {
            return SS.Get( "lowLighting" );
          }
          else
          {
            return SS.Get( "lightingTooltip" );
          }
        } );
    }

    void AddAquascaping( string type, Func<AnimalStats, ObjectData, int> GetReq, Func<AnimalStats, ObjectData, int> GetHowMany )
    {
      // The type string serves as the dictionary key, the bubble type and the icon prefix, so type
      // "plant" looks up the icon "plant_o".
      infoBubbleByKey[type] = manager
        .GetInfoBubble( type )
        .SetGetIcon( objectData => type + "_o" )
        .SetGetText( objectData =>
        {
          int req, count;
          // Fills req and count from the two delegates. The text is green when count reaches req,
          // for example "3/3", and red for "1/3".
          objectData.tank.CountReqHowMany( GetReq, GetHowMany, out req, out count );

          return "{0}/{1}".Insert(
            count,
            req
          ).SetColor( count >= req ? goodColor : badColor );
        } )
        .SetGetTooltip( objectData =>
        {
          int req, count;
          // Recounted for the tooltip so that it matches the current contents.
          objectData.tank.CountReqHowMany( GetReq, GetHowMany, out req, out count );

          return SS.Get( "aquascapingBubbleTooltip", type, count, req );
        } );

    }

    void AddPoints()
    {
      infoBubbleByKey[Type.Points] = manager
        .GetInfoBubble( Type.Points )
        .SetGetText(
          objectData =>
          {
            string pointBubbleText = string.Empty;
            // Each draw reads fresh sums. The bubble is only added while showPoints was true.
            PointValueSet pointSums = objectData.pointGenerator.GetPointSums();
            foreach ( PointType type in pointSums.Keys )
            {
              // Prestige and NegPrestige are left out. Each other type becomes its own line,
              // holding the rounded value followed by that type's sprite.
              if ( type != PointType.Prestige && type != PointType.NegPrestige )
              {
                // A newline is inserted only between entries, so the result has no leading or
                // trailing newline.
                if ( pointBubbleText != string.Empty )
                {
                  pointBubbleText += "\n";
                }
                pointBubbleText += "{0}{1}".Insert( pointSums[type].ToString( "0" ), Utility.TextSprite( ResourceData.nameByPointType[type], 1f ) );
              }
            }
            return pointBubbleText;
          }
      );
    }

    void AddViewRate()
    {
      // The view rate from the player's manager is shown with a percent sign appended, and the
      // same value plus the object's name go into the tooltip.
      infoBubbleByKey[Type.ViewRate] = manager
        .GetInfoBubble( Type.ViewRate )
        .SetGetIcon( objectData => "viewrate_o" )
        .SetGetText(
          objectData => objectData.model.playerData.viewRateManager.GetViewRate( objectData ) + "%"
      )
      .SetGetTooltip( objectData => SS.Get( "viewRateBubbleTooltip", objectData.model.playerData.viewRateManager.GetViewRate( objectData ), objectData.name ) );
    }


  }
}
