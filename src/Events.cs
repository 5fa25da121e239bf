
/// <summary>
/// Holds the string keys that objects pass to RegisterDo, Do and Get, so a handler and its caller
/// meet only when they use the same string. The field's value matters, not its name. Most values
/// repeat the field name, but several differ, and a caller must use those exact strings. The
/// payload type is set only by the generic argument at each register and call site, so every side
/// using a key must agree on it.
/// </summary>
public static class Events
{

	public static string OnScenarioCreate = "OnScenarioCreate";

	public static string Create = "Create";

	/// <summary>
	/// EntranceData rebuilds its entering queue from saved UIDs here; no payload.
	/// </summary>
	public static string Load = "Load";

	public static string Init = "Init";

	/// <summary>
	/// EelMovementData re-checks its spec here and removes itself if the spec has no eelMovement.
	/// </summary>
	public static string PostLoad = "PostLoad";

	public static string PostInit = "PostInit";

	public static string PostInit2 = "PostInit2";

	public static string ReturnedToPreviousPosition = "ReturnedToPreviousPosition";

	public static string AddedToGameWorld = "AddedToGameWorld";

	public static string UpdateWhilePaused = "UpdateWhilePaused";

	/// <summary>
	/// DropawayData clears its neighbour caches and dropped flag on this event.
	/// </summary>
	public static string RemovedFromGameWorld = "RemovedFromGameWorld";

    public static string Remove = "Remove";
	
	/// <summary>
	/// The value is "EndOfDay", not the field name, so anything matching by string must use that
	/// text.
	/// </summary>
	public static string PreDaySummary = "EndOfDay";

	public static string PreDaySummary2 = "PreDaySummary2";

	public static string NewDay = "NewDay";

	public static string GenerateNewDayTask = "GenerateNewDayTask";

    public static string AfterGeneratingNewDayTasks = "AfterGeneratingNewDayTasks";

	public static string HomeTime = "HomeTime";

	public static string PostHomeTime = "PostHomeTime";

	public static string OpenDoors = "OpenDoors";
	
    public static string AssignToGameScene = "AssignToGameScene";

    /// <summary>
    /// Used by DropawayData and EelMovementData to restore visual state once a scene exists.
    /// </summary>
    public static string PostAssignToGameScene = "PostAssignToGameScene";

    public static string PostAssignToGameScene2 = "PostAssignToGameScene2";

    public static string PreUnassignToGameScene = "PreUnassignToGameScene";

    public static string UnassignToGameScene = "UnassignToGameScene";

    public static string PostUnassignToGameScene = "PostUnassignToGameScene";

    public static string BoundsNumberUpdated = "BoundsNumberUpdated";

    /// <summary>
    /// The value is "PlaceAtCoord", shorter than the field name.
    /// </summary>
    public static string PlaceAtCoordWithAngle = "PlaceAtCoord";

    /// <summary>
    /// Queried with Get&lt;Coord&gt;; DropawayData adds its neighbour offsets to the result.
    /// </summary>
    public static string GetPositionCoord = "GetPositionCoord";

    public static string GetPosition = "GetPosition";

	/// <summary>
	/// Queried with Get&lt;int&gt;; the entrance places new objects with this angle.
	/// </summary>
	public static string GetAngle = "GetAngle";

    public static string ObjectEntered = "ObjectEntered";

	public static string ObjectCrossed = "ObjectCrossed";

    public static string GetSpecDisplayName = "GetSpecDisplayName";
	
    public static string AttachToHost = "AttachToHost";

	public static string AfterBeingAttached = "AfterBeingAttached";

	public static string BeforeBeingDetached = "BeforeBeingDetached";

    /// <summary>
    /// Payload is the former host ObjectData; EelMovementData resets its cave state on it.
    /// </summary>
    public static string AfterBeingDetached = "AfterBeingDetached";

	//Part of the Hosting data child responding to the attachment/detachmentrather than something else changing
    public static string ObjectDetachedFromMe = "ObjectDetachedFromMe";

	//Part of the Hosting data child responding to the attachment/detachmentrather than something else changing
    public static string ObjectAttachedToMe = "ObjectAttachedToMe";

    public static string GetSceneryHeight = "GetSceneryHeight";

    /// <summary>
    /// The value is "GetTop", not the field name.
    /// </summary>
    public static string GetTopHeight = "GetTop";

    /// <summary>
    /// No payload; EelMovementData rescans its host for a cave on it.
    /// </summary>
    public static string HostUpdated = "HostUpdated";

    public static string FinishedMove = "FinishedMove";

    public static string FinishedPathfind = "FinishedPathfind";

    public static string SectorMapUpdated = "SectorMapUpdated";

    public static string IsAccessibleFrom = "IsAccessibleFrom";

    public static string GetAddToFaceAngle = "GetAddToFaceAngle";

    public static string SetupAudio = "SetupAudio";

    public static string ViewPositionAngleUpdated = "ViewPositionAngleUpdated";

    /// <summary>
    /// The value is "SetViewPosition"; EelMovementData sends a Vector3 with it.
    /// </summary>
    public static string ViewPositionUpdated = "SetViewPosition";

    public static string ViewPositionUpdatedByIndex = "ViewPositionUpdatedByIndex";

    public static string ViewAngleUpdated = "ViewAngleUpdated";

    public static string ViewAngleUpdatedByIndex = "ViewAngleUpdatedByIndex";

    /// <summary>
    /// EelMovementData sends a Quaternion built from the cave's interaction angle.
    /// </summary>
    public static string ViewRotationUpdated = "ViewRotationUpdated";
    
    public static string ViewRotationUpdatedByIndex = "ViewRotationUpdatedByIndex";

    /// <summary>
    /// Payload is an AnimationData, as in the entrance's "static" and the eel's "mill" animations.
    /// </summary>
    public static string SetAnimation = "SetAnimation";

    //Indexed version passing int as first param (collection index or visual object index)
    public static string SetAnimationByIndex = "SetAnimationByIndex";

    public static string AnimationHasBeenSet = "AnimationHasBeenSet";

    public static string PlaySoundInternal = "PlaySoundInternal"; //not intended for external use, triggers on a suggested sound being played - receives the actual accessed SoundDataBody as detail

    public static string PlaySoundByIndexInternal = "PlaySoundByIndexInternal";

    /// <summary>
    /// Payload is a sound name string, such as "create" when the entrance spawns an object.
    /// </summary>
    public static string PlaySound = "PlaySound";

    public static string SetSizeByIndex = "SetSizeByIndex";

    public static string GetVisualObject = "GetVisualObject";

    //Indexed version passing int as first param (collection index or visual object index)
    public static string GetVisualObjectByIndex = "GetVisualObjectByIndex";

    public static string AssignVisualObject = "AssignVisualObject";

    public static string EditVisualObject = "EditVisualObject";

    public static string PostEditVisualObject = "PostEditVisualObject";

    public static string GetNumberOfInstances = "GetNumberOfInstances";

    public static string GetCenter = "GetCenter";

    public static string SelectMeshes = "SelectMeshes";

    public static string OnAnimationFinished = "OnAnimationFinished";

    public static string SetDirtyness = "SetDirtyness";

    public static string GetBubbleAddHeight = "GetBubbleAddHeight";

    public static string GetHighlightCoords = "GetHighlightCoords";

    public static string ShadowSettingUpdate = "ShadowSettingUpdate";

    public static string SizeUpdated = "SizeUpdated";

    public static string GetDisableCollider = "GetDisableCollider";

    public static string VONeedsOnScreenCheck = "VONeedsOnScreenCheck";

    public static string ConvertAnimation = "ConvertAnimation";

    public static string GetPatternForMesh = "GetPatternForMesh";

    /// <summary>
    /// No payload; EelMovementData runs its cave countdown on it.
    /// </summary>
    public static string DoMovement = "DoMovement";

	public static string FeedAtLocation = "FeedAtLocation";

    public static string MoveToCenter = "MoveToCenter";

    public static string ResetMovement = "ResetMovement";

    public static string ContainedGetStarting = "ContainedGetStarting";

    public static string AssignBounds = "AssignBounds";

    public static string MoveAndDoAtLocation = "MoveAndDoAtLocation";
    
    public static string StartClimb = "StartClimb";

    public static string SetNormalMovementEnabled = "SetNormalMovementEnabled";

    public static string GetRotation = "GetRotation";
    
    public static string GetIgnoreHeight = "GetIgnoreHeight";

    public static string IsAttractedByMe = "IsAttractedByMe";

    public static string IsAttractable = "IsAttractable";

    public static string CalledToAttraction = "CalledToAttraction";

    public static string GetAttractionCoordAngles = "GetAttractionCoordAngles"; //these coords must already be oriented

    public static string AttractionViewedBy = "AttractionViewedBy";

    public static string GetViewPeriod = "GetViewPeriod";

    public static string GetViewPercentage = "GetViewPercentage";

    public static string AddPrestigeData = "AddPrestigeData";

    public static string GetAttractionRange = "GetAttractionRange";

    /// <summary>
    /// The value is "ViewedAttraction", not the field name.
    /// </summary>
    public static string ViewedPointGenerator = "ViewedAttraction";

    public static string GetPoints = "GetPoints";

	public static string GetTankBonus = "GetTankBonus";

	public static string GetEstimatedPointIncome = "GetEstimatedPointIncome";

    public static string PrestigeEnjoyChance = "PrestigeEnjoyChance";

    public static string PrestigeDislikeChance = "PrestigeDislikeChance";

    /// <summary>
    /// Queried with Get&lt;AnimalStats&gt;, which EelMovementData null-checks before reading
    /// isCave; the value equals EventsSpec.GetAnimalStats.
    /// </summary>
    public static string GetAnimalStats = "GetAnimalStats";

    public static string IsAllRequirementsMet = "IsAllRequirementsMet";

    public static string EatObject = "EatObject";

    public static string EatObjectMovement = "EatObjectMovement";

    public static string Eat = "Eat";

    public static string EatComplete = "EatComplete";

    public static string EatCancel = "EatCancel";

    public static string IsAllowedOnLand = "IsAllowedOnLand";

    public static string IsLandOnly = "IsLandOnly";

    public static string GetStickers = "GetStickers";

    public static string HidePickUpButton = "HidePickUpButton";

    /// <summary>
    /// Payload is the leaving ObjectData; the entrance removes it through the model.
    /// </summary>
    public static string ObjectLeavingAquarium = "ObjectLeavingAquarium";

	/// <summary>
	/// Payload is the leaving ObjectData; the entrance calls RemoveFromGameWorld(true) on it.
	/// </summary>
	public static string StaffLeavingAquarium = "StaffLeavingAquarium";

    public static string GetBarValue = "GetBarValue";

    public static string GetGlobalPointModifier = "GetGlobalPointModifier";

    public static string HideThisObjectIfStaffHasNoTask = "HideThisObjectIfStaffHasNoTask";

    /// <summary>
    /// This key and the next six use lowercase values unlike their field names; FixEquipment is
    /// "fix" and GiveTalk is "talk".
    /// </summary>
    public static string Feed = "feed";

    public static string CollectItem = "collectItem";

    public static string FixEquipment = "fix";

    public static string Sweep = "sweep";

    public static string Clean = "clean";

    public static string GiveTalk = "talk";

    public static string RefillShelf = "refillShelf";

    public static string BeingCleaned = "BeingCleaned";

    public static string JustFixed = "JustFixed";

    public static string IsBrokenDown = "IsBrokenDown";

    public static string WantsItem = "WantsItem";

    public static string GetKnockdownForTask = "GetKnockdownForTask";

    public static string GetTaskPriorities = "GetTaskPriorities";

    public static string GetTaskPriority = "GetTaskPriority";

    public static string IsAllowedToUseItem = "IsAllowedToUseItem";

    public static string IsAllowedToDoSkillNumber = "IsAllowedToDoSkillNumber";

    public static string ItemNotAvailable = "ItemNotAvailable";

    public static string StartTask = "StartTask";

    public static string StartTaskSeparateDifficulties = "StartTaskSeparateDifficulties";

    public static string TaskFinished = "TaskFinished";

    public static string GetTaskProgress = "GetTaskProgress";

    public static string GetAssignedAccessory = "GetAssignedAccessory";

    public static string TaskStatusChanged = "TaskStatusChanged";

    public static string GetSkillChange = "GetSkillChange";

    public static string GetCapacityChange = "GetCapacityChange";

    public static string GetTalentChange = "GetTalentChange";

    public static string GetSkillString = "GetSkillString";

    public static string GetSkillNote = "GetSkillNote";

    public static string GetTalentString = "GetTalentString";

    public static string GetCustomCapacity = "GetCustomCapacity";

    public static string SystemUpdated = "SystemUpdated"; // internal systemdata is telling us that something has been updated

    public static string RemovedFromSystem = "RemovedFromSystem";

    public static string ConnectTo = "ConnectTo";

    public static string CanConnectTo = "CanConnectTo";

    public static string GetPumpRange = "GetPumpRange";

    public static string GetConnectedTo = "GetConnectedTo";

    public static string GetVolume = "GetVolume";

    public static string AffectsSystemChemistry = "AffectsSystemChemistry";

    public static string GetLineType = "GetLineType";
    
    public static string GetConnectedObjects = "GetConnectedObjects";

    public static string GetConnectLimit = "GetConnectLimit";

    public static string GetConnectLabel = "GetConnectLabel";

    public static string DisconnectObjectFromConnector = "DisconnectObjectFromConnector";

    // Until here only system/connection

    public static string UpdateSpeed = "UpdateSpeed";

    /// <summary>
    /// DropawayData only recomputes flags this event has cleared, so it must be raised before
    /// FloorGridUpdated or the recompute is skipped.
    /// </summary>
    public static string PreFloorGridUpdated = "PreFloorGridUpdated";

    /// <summary>
    /// Triggers DropawayData's neighbour recompute and camera refresh unless its spec is manual.
    /// </summary>
    public static string FloorGridUpdated = "FloorGridUpdated";

    /// <summary>
    /// Payload is a bool[] of which DropawayData reads indices 0 to 3 as camera quarters.
    /// </summary>
    public static string CameraUpdated = "CameraUpdated";

    public static string GetAccessHeight = "GetAccessHeight";

    public static string GetWaterHeightAdjustment = "GetWaterHeightAdjustment";

    /// <summary>
    /// Passed to SwimToPosition as the arrival event, and the eel's handler takes an int index for
    /// advancedSpotMovement.GetData.
    /// </summary>
    public static string SitInCave = "SitInCave";

    public static string DoFeedAnimation = "DoFeedAnimation";

    public static string OpenOnAdvanced = "OpenOnAdvanced";

    public static string GetSellFactor = "GetSellFactor";
}
