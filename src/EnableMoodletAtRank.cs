/*
 * Holds a moodlet name paired with a rank number.
 */
using UnityEngine;

public class EnableMoodletAtRank
{
    public string moodlet;
    public int rank;
}
