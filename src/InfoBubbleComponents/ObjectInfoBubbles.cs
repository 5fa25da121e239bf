using System;
using System.Collections.Generic;
namespace InfoBubbleComponents {
	public class Pumped : AbstractInfoBubbleComponent {
		/**<summary>Which spec tags this component should list under.</summary>*/
		public static string[] specNames = new[] {"pump", "connectTo"};
		/**<inheritdoc/>*/
		public Pumped(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager) {}
		/**<inheritdoc/>*/
		public override void EvaluateRequiredBubbles(ObjectData cachedObject) {
			// Read here, off the render thread, so the closure only captures a plain bool instead
			// of touching the object later.
			bool disconnected = (cachedObject.Get<int>(Events.GetConnectedTo) == 0);
			RenderThread.Do(() => {
				// The bubble is hidden while the pipe connector tool is active, since the player
				// is already fixing connections then.
				if (!(Backbone.instance.control.currentTool == PipeConnectorTool.instance) && disconnected) {
					if (!infoBubbleByKey.ContainsKey(InfoBubbleComponents.Type.Disconnected)) {
						AddDisconnected();
					}
				} else {
					// Removal runs both when connected and while the connector tool is active, so
					// switching to that tool clears any shown bubble.
					manager.RemoveType(InfoBubbleComponents.Type.Disconnected, 0.05f);
				}
			});			
		}
		/**<summary>Add the "not connected" bubble.</summary>*/
		private void AddDisconnected() {
			infoBubbleByKey[Type.Disconnected] = manager.GetInfoBubble(InfoBubbleComponents.Type.Disconnected, true, 1f)
				.SetGetIcon(objectData => "pipeEnd")
				.SetGetTooltip(objectData => SS.Get("notConnected"))
				.SetOnClick(objectData => {
					// Clicking the bubble starts a connection from this object and sets NoTool as
					// the tool to return to afterwards.
					PipeConnectorTool.instance.SetStartObjectAndTool(objectData, NoTool.instance);
					Backbone.instance.control.currentTool = PipeConnectorTool.instance;
				});
		}
	}
	public class ItemBox : AbstractInfoBubbleComponent {
		/**<summary>The spec tag this component should list under.</summary>*/
		public static string specName = "itemBox";
		/**<inheritdoc/>*/
		public ItemBox(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager) {}
		/**<inheritdoc/>*/
		public override void EvaluateRequiredBubbles(ObjectData cachedObject) {
			//Get item contents so we can use closures for the icon and tooltips.
			var contents = new Dictionary<string, int>();
			// Counts are taken now, before the render thread runs, so the closure below works on
			// this snapshot rather than on live data.
			foreach (string itemName in cachedObject.GetSpec().itemBox.items) {
				contents[itemName] = ItemData.GetItemCountOnHost(cachedObject, itemName);
			}
			//Don't show for things with an explicit refiller because we're not sure exactly how they refill.
			if (cachedObject.GetSpec().itemBox.refillItem == null) {
				// Queued work can run after later evaluations, so the key check inside must happen
				// here and not before queuing.
				RenderThread.Do(() => {
					foreach (string itemName in contents.Keys) {
						//If there is something in the world, always remove warning and live in a weird state until it empties.
						if (Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff || contents[itemName] > 0 || !ToolIsNoTool()) {
							// Any item with a nonzero count, a non-default tool or the global
							// switch drops that item's bubble; each item is judged on its own.
							manager.RemoveType(itemName, 0.3f);
							continue;
						}
						//Unlike other components, we do want to check here whether we already have a bubble; since contents aren't evaluated right away, we need to check after all our processing.
						if (!infoBubbleByKey.ContainsKey(itemName)) {
							AddItem(itemName);
						}
					}
				});
			}
		}
		/**<summary>Add a "empty" bubble.</summary>*/
		private void AddItem(string item) {
			// Bubbles are keyed by item name, so a box holding several item types can show one
			// empty bubble per type.
			infoBubbleByKey[item] = manager.GetInfoBubble(item, true, 1f)
				.SetGetIcon(objectData => "empty")
				.SetGetTooltip(
					objectData => objectData.HasTag("foodDispenser")
						? SS.Get("emptyTooltipFoodDispenser")
						: SS.Get("emptyTooltip")
				);
		}
		/**<summary>Whether the current tool is the empty tool.</summary>*/
		private static bool ToolIsNoTool() {
			return Backbone.instance.control.currentTool == NoTool.instance;
		}
	}
	public class Guest : AbstractInfoBubbleComponent {
		/**<summary>The spec tag this component should list under.</summary>*/
		public static string specName = "guest";
		/**<inheritdoc/>*/
		public Guest(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager) {}
		/**<inheritdoc/>*/
		public override void EvaluateRequiredBubbles(ObjectData cachedObject) {
			//Get clone so we can use it in the closures.
			var moodlets = cachedObject.guest.moodlets.CloneDictionary();
			// The moodlet dictionary is cloned first so later changes to the guest do not alter
			// what this queued closure sees.
			RenderThread.Do(() => {
				foreach (GuestData.Moodlet moodlet in moodlets.Keys) {
					//Only want to show when the number of successive failures matches the constant
					int successiveFailuresMatchingConstant = 0;
					//Fun is not currently trackable.
					if (moodlet == GuestData.Moodlet.fun) {
						// The fun moodlet never gets a bubble, whatever its value.
						continue;
					}
					string moodletName = GuestData.nameByMoodlet[moodlet];
					// With the threshold at 0, any value of 0 or more removes the bubble, so only
					// negative values reach AddItem.
					if (moodlets[moodlet] >= successiveFailuresMatchingConstant || Backbone.instance.worldUI.infoBubbleManager.needsAlwaysOff) {
						manager.RemoveType(moodletName, 0.3f);
						continue;
					}
					//Ignore that things que up in the render thread, double check later on.
					if (!infoBubbleByKey.ContainsKey(moodletName)) {
						AddItem(moodletName);
					}
				}
			});
		}
		/**<summary>Add a bubble corresponding to the moodlet.</summary>*/
		private void AddItem(string moodlet) {
			// The moodlet name doubles as the bubble key, the icon suffix and the tooltip key
			// prefix, so all three must stay in step.
			infoBubbleByKey[moodlet] = manager.GetInfoBubble(moodlet, false, 1f)
				//All the names match the icon names!
				.SetGetIcon(objectData => "low_"+moodlet)
				.SetGetTooltip(objectData => SS.Get(moodlet+"_tooltip"))
				//Moodlets are always on, so never show bg.
				.SetGetShowBackground(() => false);
		}
	}
	public class Accessible : AbstractInfoBubbleComponent {
		/**<summary>The spec tag this component should list under.</summary>*/
		public static string specName = "immobile";
		/**<inheritdoc/>*/
		public Accessible(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager) {}
		/**<inheritdoc/>*/
		public override void EvaluateRequiredBubbles(ObjectData cachedObject) {
			// True when the object can be reached once height is ignored but needs a nonzero
			// access height; this picks the platform variant of the bubble.
			bool accessibleIgnoreHeight = cachedObject.map.IsAccessibleCoord('c', false) && cachedObject.Get<int>(Events.GetAccessHeight) > 0;
			bool accessible = cachedObject.map.IsAccessibleCoord('c', true);
			RenderThread.Do(() => {
				//Remove alerts if the object is accessible or warnings are switched off.
				if (accessible || Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff) {
					manager.RemoveType(InfoBubbleComponents.Type.Accessible, 0.3f);
					return;
				}
				//Ignore that things que up in the render thread, double check later on.
				if (!infoBubbleByKey.ContainsKey(InfoBubbleComponents.Type.Accessible)) {
					// The variant is fixed when the bubble is created; while it stays shown, a
					// later change in accessIgnoreHeight does not update its icon.
					AddAccessible(accessibleIgnoreHeight);
				}
			});
		}
		/**<summary>Add "red shoe" or "needs platform" bubble depending on accesibility. Should probably differntiate between different configurations of furniture.</summary>*/
		private void AddAccessible(bool accessibleIgnoreHeight) {
			infoBubbleByKey[InfoBubbleComponents.Type.Accessible] = manager.GetInfoBubble(InfoBubbleComponents.Type.Accessible, true, 1f)
				.SetGetIcon(objectData => !accessibleIgnoreHeight ? "inaccessible2" : "needs_platform")
				.SetGetTooltip(objectData => SS.Get("inaccessible"+(accessibleIgnoreHeight ? "Platform" : String.Empty)));
		}
	}
	public class PointGenerator : AbstractInfoBubbleComponent {
		/**<summary>The spec tag this component should list under.</summary>*/
		public static string specName = "pointGenerator";
		/**<inheritdoc/>*/
		public PointGenerator(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager) {}
		/**<inheritdoc/>*/
		public override void EvaluateRequiredBubbles(ObjectData cachedObject) {
			// A missing point generator counts as no points, so the bubble is removed.
			PointValueSet points = cachedObject.pointGenerator == null ? null : cachedObject.pointGenerator.GetPointSums();
			bool showPoints = false;
			if (points != null) {
				foreach (float value in points.Values) {
					if (value > 0) {
						showPoints = true;
						break;
					}
				}
			}
			RenderThread.Do(() => {
				// Shown only if some point sum is positive and point bubbles are switched on
				// globally.
				if (showPoints && Backbone.instance.worldUI.infoBubbleManager.pointBubblesAlwaysOn) {	
					if (!infoBubbleByKey.ContainsKey(InfoBubbleComponents.Type.Points)) {
						AddPoints();
					}
				} else {
					manager.RemoveType(InfoBubbleComponents.Type.Points, 0.3f);
				}
			});
		}
		/**<summary>Add a bubble showing what points an objet produces.</summary>*/
		private void AddPoints() {
			infoBubbleByKey[InfoBubbleComponents.Type.Points] = manager.GetInfoBubble(InfoBubbleComponents.Type.Points, true, 1f)
				.SetGetText(delegate(ObjectData objectData) {
					string pointList = String.Empty;
					foreach (KeyValuePair<PointType, float> keyValuePair in objectData.pointGenerator.GetPointSums()) {
						// Prestige entries and zero values are left out; negative non-prestige
						// values still appear in the list.
						if (keyValuePair.Key != PointType.Prestige && keyValuePair.Key != PointType.NegPrestige && keyValuePair.Value != 0) {
							if (pointList != String.Empty)
								pointList += "\n";
							// Each line is the value rounded to a whole number followed by the
							// point type's sprite, e.g. 12.6 gives "13" and the icon.
							pointList += ExtensionMethods.Insert("{0}{1}", keyValuePair.Value.ToString("0"), Utility.TextSprite(ResourceData.nameByPointType[keyValuePair.Key], 1f, true));
						}
					}
					return pointList;
				});
		}
	}
}
