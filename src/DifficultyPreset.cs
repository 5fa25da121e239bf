/// <summary>
/// Holds one difficulty level's id and its four per-area difficulty levels.
/// </summary>
public class DifficultyPreset
{
	public string id;
	public int costs;
	public int animalFragility;
	public int guestDifficulty;
	public int breakdowns;
}
