using Newtonsoft.Json;

namespace Breeding {
	/**<summary>Stores all the original data for a parent before deletion so we can generate new information about it to display later.</summary>*/
	public class ParentData {
		/**<summary>The original uid of the parent.</summary>*/
		public int uid;
		/**<summary>The original name of the parent.</summary>*/
		public string name;
		/**<summary>The original modified id of the parent.</summary>*/
		public string specId;
		/**<summary>(Not AutoBreeding) The original UID of the parent's parent.</summary>*/
		public int parentA;
		/**<summary>(Not AutoBreeding) The original UID of the parent's other parent.</summary>*/
		public int parentB;
		/**<summary>The original pattern of the parent.</summary>*/
		public int pattern;
		/**<summary>The original hue of the parent.</summary>*/
		public int hue;
		
		/**<summary>Necessary to initialize after deserialization.</summary>*/
		private Model model;
		
		/**<summary>For serialization.</summary>*/
		public ParentData() {}
		/**<summary>For creating the Parent Data.</summary>*/
		public ParentData(ObjectData o) {
			// Only model and uid are set here; name, specId, pattern and hue stay null or zero
			// until assigned elsewhere.
			model = o.model;
			uid = o.uid;
		}
		
		/**<summary>The name, but if name is null it loads the current name automatically, if object exists.</summary>*/
		[JsonIgnore]
		public string autoName {
			get {
				if (name != null) { return name; }
				// If no object has this uid, the lookup result is used without a null check,
				// unlike autoSpec.
				return model.GetObjectByUID(uid).name;
			}
		}
		
		/**<summary>The spec, but if it is null it loads from the object if it exists; for phantoms always gets original id.</summary>*/
		[JsonIgnore]
		public string autoSpec {
			get {
				// A stored specId always wins over the live object's modified id.
				if (specId != null) { return specId; }
				var obj = model.GetObjectByUID(uid);
				if (obj != null) { return obj.GetModifiedId(); }
				return null;
			}
		}
		
		/**<summary>Needs a model instance to do its thing.</summary>*/
		internal void Init(Model m) {
			// A deserialized instance has no model until this is called; the auto properties and
			// parent lookups depend on it.
			model = m;
		}
		/**<summary>Copy in non-time-related data from a different instance: probably from the same UID.</summary>*/
		internal void CopyParentsFrom(ParentData fromPD) {
			parentA = fromPD.parentA;
			parentB = fromPD.parentB;
		}
		/**<summary>Get the requested parent, or null if there's no parent. Doesn't check whether the parent got iffy or not.</summary>*/
		internal ParentData GetParentA() {
			// A uid of 0 means no parent recorded.
			return parentA == 0 ? null : GetParent(parentA);
		}
		/**<summary>Get the requested parent, or null if there's no parent. Doesn't check whether the parent got iffy or not.</summary>*/
		internal ParentData GetParentB() {
			return parentB == 0 ? null : GetParent(parentB);
		}
		/**<summary>Gets the current name of the requested parent (if it exists), or null if there's no parent.</summary>*/
		internal string GetParentNameA() {
			// GetParent can return null when the uid is missing from the auto breeding data, and
			// the name is then null as well.
			return parentA == 0 ? null : GetParent(parentA)?.autoName;
		}
		/**<summary>Gets the current name of the requested parent (if it exists), or null if there's no parent.</summary>*/
		internal string GetParentNameB() {
			return parentB == 0 ? null : GetParent(parentB)?.autoName;
		}
		/**<summary>Gets the parent data if it exists in the autobreeding data.</summary>*/
		private ParentData GetParent(int uid) {
			// Parents are looked up only in the auto breeding manager, not in the live world.
			var parentPD = model.playerData.autoBreedingManager.GetParentData(uid);
			if (parentPD != null) {
				return parentPD;
			}
			return null;
		}
	}
}
