using UnityEngine;

/// <summary>
/// A point in game time: the zero-based day and the tick within it. A day has
/// DateAndTimeData.TicksInDay ticks; the clock counts timeTickNumber up and starts a new day when
/// it reaches that. Saved with the model as its two numbers.
/// </summary>
public struct DayTick {
    public int dayNumber;
    public int timeTickNumber;

    public DayTick(int dayNumber, int timeTickNumber) {
        this.dayNumber = dayNumber;
        this.timeTickNumber = timeTickNumber;
    }

    /// <summary>
    /// Ticks since the start of day 0, e.g. day 2 tick 100 gives 2 * 6720 + 100 = 13540.
    /// </summary>
    public int ToTicks() {
        return dayNumber * DateAndTimeData.TicksInDay + timeTickNumber;
    }

    /// <summary>
    /// The length as a count of days, rounded to the nearest whole day.
    /// </summary>
    public string ToDays() {
        return ToDays(Mathf.RoundToInt(ToTicks() / (float)DateAndTimeData.TicksInDay));
    }

    /// <summary>
    /// A number of days as text, e.g. "3 days" or "1 day".
    /// </summary>
    public static string ToDays(int days) {
        return SS.Get("justDays", days, SS.Get(days == 1 ? "day" : "days"));
    }
}
