using System.Collections.Generic;

/// <summary>
/// What one guest has seen and reacted to during the visit, so repeated views give less or no
/// prestige. Keys are chosen by whatever is seen: an animal or aquascaping id, a talk id, a
/// poster's seenId, a feeding show's id; the value counts the sightings (or reactions) so far.
/// </summary>
public class SeenHistory {
    public Dictionary<string, int> unique = new Dictionary<string, int>();

    /// <summary>
    /// Net prestige this guest has given from views, positive minus negative.
    /// </summary>
    public int prestigeTotal;

    public void Clear() {
        unique.Clear();
        prestigeTotal = 0;
    }
}
