/*
 * Records the hardest difficulty a level was finished on and the fewest days taken at that
 * difficulty.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelStats {
    private Dictionary<string, int> DifficultyValues = new Dictionary<string, int>{
        {"easy", 0},
        {"normal", 1},
        {"hard", 2},
        {"brutal", 3}
    };

    public string highestDifficulty;
    public int days;

	/// <summary>
	/// Harder replaces both fields; equal keeps the smaller day count (hard in 30, then hard in 25,
	/// gives 25); easier changes nothing. An unknown name or a null stored difficulty makes the
	/// lookup throw, which is logged with no change.
	/// </summary>
	internal void HighestDifficulty(string difficulty, int days) {
		try {
            if (DifficultyValues[difficulty] > DifficultyValues[highestDifficulty]) {
                this.days = days;
                highestDifficulty = difficulty;
            }
            else if (DifficultyValues[difficulty] == DifficultyValues[highestDifficulty]) {
                this.days = Mathf.Min(this.days, days);
            }
        }
        catch (System.Exception) {
            Debug.LogException(new System.Exception("Difficulty not recognised. New: " + difficulty + ", old: " + highestDifficulty));
            return;
        }
    }
}
