/*
 * Holds the podium's configuration and builds the dropdown options for talk hour and days between
 * talks; CreateData attaches a PodiumData to each object that lacks one.
 */
using System;
using UnityEngine;

using System.Collections.Generic;
[Serializable]
public class PodiumSpec : AbstractObjectSpec
{
    public int talkAngle;
    public int range;

    public int[] hourTimes;
    public int maxDaysBetween;

    public override void Load(ObjectSpec spec) {
        
    }

    public override void CreateData( ObjectData o ) {
        if (o.podium == null)
            o.podium = new PodiumData();
    }

    internal List<DropdownData> GetAvailableTimes() {
        List<DropdownData> list = new List<DropdownData>();
        // One entry per configured hour: the value is the hour itself, and the label is the time
        // of day for hour × TicksInHour.
        for (int i = 0; i < hourTimes.Length; i++) {
            list.Add( new DropdownData( hourTimes[i], DateAndTimeControls.GetTime(hourTimes[i] * DateAndTimeData.TicksInHour) ) );
        }
        return list;
    }

    internal List<DropdownData> GetBetweenDays() {
        List<DropdownData> list = new List<DropdownData>();
        // Values run from 0 to maxDaysBetween − 1, so maxDaysBetween 3 gives the options 0, 1 and
        // 2, labelled with the same digits.
        for (int i = 0; i < maxDaysBetween; i++) {
            list.Add( new DropdownData( i, i.ToString() ) );
        }
        return list;
    }
}
