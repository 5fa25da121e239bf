/*
 * Progress bar for a mood out of 100, hidden when the mood is zero or less. The fill is mood /
 * 100, so a mood of 50 fills half the bar. The colour is happy, medium or sad depending on the
 * configured cutoffs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	public class MoodBar : ProgressBar 
    {
		public static Color HappyColor = Utility.ColorFromHex(0x73C83AFF);
		public static Color MediumColor = Utility.ColorFromHex(0xFFB026FF);
		public static Color SadColor = Utility.ColorFromHex(0xD4311AFF);

		public MoodBar SetMood(int mood)
		{
			if(mood <= 0)
			{
				gameObject.SetActive(false);
				return this;
			}
			gameObject.SetActive(true);
			SetProgress(mood / 100f);

			if(mood >= Parameters.values.happyMoodCutoff)
				Color(HappyColor);
			else if(mood >= Parameters.values.sadMoodCutoff)
				Color(MediumColor);
			else 
				Color(SadColor);

			return this;
		}
	}
}
