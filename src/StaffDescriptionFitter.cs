/*
 * Picks a description key for a staff member by testing candidate fits in random order, preferring
 * those not marked to be tried last. The first call splits the dictionary's entries into two
 * cached lists. Those lists are reshuffled with the supplied random function on every call, so
 * entries added after the first call are never tried. When no fit matches, one of two fixed keys
 * is returned based on gender parity.
 */
using System.Collections.Generic;

public class StaffDescriptionFitter : Dictionary<string, StaffDescriptionFitter.StaffFit> {

	private List<KeyValuePair<string, StaffFit>> orderToTry;
	private List<KeyValuePair<string, StaffFit>> orderToTryLast;

	public string GetDescriptionCode(StaffData staff, System.Func<int, int, int> randomFunction){
		// The split is built once and kept, so later calls only reshuffle the cached lists.
		if(this.orderToTry == null){
			orderToTry = new List<KeyValuePair<string, StaffFit>>();
			orderToTryLast = new List<KeyValuePair<string, StaffFit>>();

			foreach(KeyValuePair<string, StaffFit> kvp in this){
				if(kvp.Value.tryLast){
					orderToTryLast.Add(kvp);
				}else{
					orderToTry.Add(kvp);
				}
			}
		}

		Utility.KnuthShuffle(orderToTry, randomFunction);
		Utility.KnuthShuffle(orderToTryLast, randomFunction);

		foreach(KeyValuePair<string, StaffFit> kvp in orderToTry){
			if(kvp.Value.Fits(staff)){
				return kvp.Key;
			}
		}


		foreach(KeyValuePair<string, StaffFit> kvp in orderToTryLast){
			if(kvp.Value.Fits(staff)){
				return kvp.Key;
			}
		}

		// This fallback runs only when no entry in either list fits.
		if(staff.appearance.gender % 2 == 0){
			return "staff48Desc";
		}else{
			return "staff8Desc";
		}
	}

	public class StaffFit {
		public int gender;
		public Dictionary<string, Fit> talents;
		public Dictionary<string, Fit> skills;
		public bool tryLast;

		internal bool Fits(StaffData staff){
			// The stored gender is compared with the staff gender reduced to parity, so it should
			// be 0 or 1.
			if(this.gender != staff.appearance.gender%2) return false;

			if(this.talents != null){
				foreach(KeyValuePair<string, Fit> kvp in this.talents){
					int value = staff.talents[kvp.Key];
					if(kvp.Value.min > value || kvp.Value.max < value){
						return false;
					}
				}
			}
			if(this.skills != null){
				foreach(KeyValuePair<string, Fit> kvp in this.skills){
					int value;
					// A skill the staff lacks leaves value at 0, so a fit with min 0 still passes
					// for it.
					staff.skills.TryGetValue(kvp.Key, out value);
					if(kvp.Value.min > value || kvp.Value.max < value){
						return false;
					}
				}
			}
			return true;
		}
	}

	public class Fit {
		public int min;
		/// <summary>
		/// An unset range is 0 to 10, so a listed talent or skill with no bounds accepts any value
		/// in that span.
		/// </summary>
		public int max = 10;
	}
}
