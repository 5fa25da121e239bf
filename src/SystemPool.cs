/*
 * Groups system nodes into one pool and works out the pool's combined filtration totals and water
 * quality. Only the node uids in nodes are serialized. Init rebuilds nodeObjects from those uids
 * through the model's systemManager, and it must run before RemoveNode, which uses the model. Each
 * AddNode or RemoveNode re-sums the per-node stats in NodeUpdated, recomputes currentWaterQuality
 * and sends SystemUpdated to every node's object. Static curve helpers turn raw capacities into
 * scores with diminishing returns, and the other queries check pH tolerance and water-type
 * compatibility of objects hosted on the nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class SystemPool
{
    public int uid;
    public HashSet<int> nodes = new HashSet<int>();

    public float currentWaterQuality;
    public string waterType;

    private Model model;

    [JsonIgnore]
    public HashSet<SystemNode> nodeObjects = new HashSet<SystemNode>();

    public SystemPool()
    {
    }

    public SystemPool(int uid)
    {
        this.uid = uid;
        this.currentWaterQuality = 100f;
    }


    public void Init(Model m)
    {
        model = m;

        foreach (int nodeUid in nodes)
        {
            SystemNode node = m.systemManager.nodeFromId[nodeUid];
            nodeObjects.Add(node);
        }
    }

    public void AddNode(SystemNode node)
    {
        nodes.Add(node.uid);
        nodeObjects.Add(node);

        NodeUpdated();
    }

    public void RemoveNode(SystemNode node)
    {
        nodes.Remove(node.uid);
        nodeObjects.Remove(node);

        // Removing the last node deletes the pool from the system manager instead of recalculating
        // an empty total.
        if (nodes.Count == 0)
        {
            model.systemManager.RemoveSystemPool(this);
            return;
        }

        NodeUpdated();
    }

    [JsonIgnore]  
    public float filterPower;
    [JsonIgnore]
    public int volume;
    [JsonIgnore]
    public int mechanical;
    [JsonIgnore]
    public int skimming;
    [JsonIgnore]
    public int nitrateReacting;
    [JsonIgnore]
    public int uvSterilising;
    [JsonIgnore]
    public int heatChill;
    [JsonIgnore]
    public int bioload;
    [JsonIgnore]
    public int phPower;

    internal void NodeUpdated()
    {
        // Totals are reset and re-summed from scratch, so repeated calls never double-count.
        // filterPower is not touched here.
        volume = 0;
        mechanical = 0;
        skimming = 0;
        nitrateReacting = 0;
        uvSterilising = 0;
        heatChill = 0;
        bioload = 0;
        phPower = 0;

        foreach (var pair in nodeObjects)
        {
            volume += pair.volume;
            mechanical += pair.mechanical;
            skimming += pair.skimming;
            nitrateReacting += pair.nitrateReacting;
            uvSterilising += pair.uvSterilising;
            heatChill += pair.heatChill;
            bioload += pair.bioload;
            phPower += pair.ph;
        }

        // Only bioload and the four filtration totals feed quality; volume, heatChill and phPower
        // do not. Example: bioload 10 with each filtration total at 10 gives 89.
        currentWaterQuality = CalculateWQFour(bioload, mechanical, skimming, nitrateReacting, uvSterilising);

        foreach (var node in nodeObjects)
        {
            node.mainObject.Do(Events.SystemUpdated);
        }
    }

    internal int GetWaterQualityWithValues(float mechAdd, float bioAdd)
    {
        // The smaller of the biological side and the mechanical side counts in full, and each
        // side's surplus over it is curved with factor 30. Example: mechanical 40, nitrate plus
        // skimming 20, no additions, volume 100: mins is 20, the mechanical surplus of 20 curves
        // to 12, and sqrt(20 + 6) / sqrt(100) * 65 rounds to 33.
        var mins= Mathf.Min((nitrateReacting + skimming + bioAdd), mechanical + mechAdd);
        var convMech = CurveConversion(mechanical + mechAdd -mins, 30);
        var convbio = CurveConversion(nitrateReacting + skimming + bioAdd -mins, 30);
        return (int)Math.Round(Math.Sqrt(mins+ (convMech + convbio)/2 ) / Math.Sqrt(volume) * 65);
    }

    internal float GetPhDifferencePercentage(List<string> canLiveIn)
    {
        // Gives the distance outside the tolerated pH range as a fraction of volume, e.g. 3 / 10 =
        // 0.3.
        return (float)GetPhDifference(canLiveIn)/volume; 
    }

    internal int GetPhDifference(List<string> canLiveIn)
    {
        // The range starts empty, with min above max. The bounds are halved so the subtractions at
        // the end stay within int range for ordinary phPower values.
        int min = int.MaxValue / 2; 
        int max = int.MinValue / 2;
        if (canLiveIn.Contains(AnimalStats.Ph.Neutral))
        {
            // Neutral tolerates values strictly between -volume and volume. Example with volume 10
            // and only Neutral: the range is -9 to 9, so phPower 12 is 3 away.
            min = -volume + 1;
            max = volume -1;
              
        }
        if (canLiveIn.Contains(AnimalStats.Ph.Acidic))
        {
            // Acidic opens the range downward without limit and tolerates at least everything up
            // to -volume. Alkaline mirrors this upward from volume.
            min = int.MinValue / 2;
            max = Mathf.Max(max, -volume) ;
        }
        if (canLiveIn.Contains(AnimalStats.Ph.Alkaline))
        {
            max = int.MaxValue / 2;
            min = Mathf.Min(min, volume);
        }

        if(phPower <= max && phPower >= min)
        {
            return 0;
        } else
        {
            return Mathf.Min(Mathf.Abs(phPower - max),Mathf.Abs(phPower-min));
        } 
    }
    internal void SetWaterType(string setTankWaterType)
    {
        this.waterType = setTankWaterType;
        UpdateTankGraphics();
    }

    private void UpdateTankGraphics()
    {
        RenderThread.Do(() =>
        {
            foreach (var node in nodeObjects)
            {
                if (node.mainObject.tank != null)
                {
                    node.mainObject.Do(Events.EditVisualObject, node.mainObject.GetVisualObject());
                }
            }
        });
    }

    // these are hot code and are called a lot, avoid extra allocations where you can.
    public static float CalculateFilterPowerThree(int mechanical, int biological, float volumeSkimming)
    {
        // Example: mechanical 50, biological 20, skimming 20: the lowest is 20, the mechanical
        // surplus of 30 curves to 15, giving 20 + 15 / 3 = 25.
        float lowestPara = Mathf.Min(mechanical, biological, volumeSkimming);

        // for the remaining items, we run them through the 1/(1+x) curve
        // the outcome is that if you have a lot of spare mechanical over the biological, then it makes 
        // removing biological quicker, but with diminishing returns, and it never reaches max

        var p1 = CurveConversion(mechanical - lowestPara, 30);
        var p2 = CurveConversion(biological - lowestPara, 30);
        var p3 = CurveConversion(volumeSkimming - lowestPara, 30);

        float power = lowestPara + (p1 + p2 + p3) / 3f;

        return power;
    }

    public static int CalculateWQFour(int bioload, int mechanical, int skimming, int nitrateReacting, int uvSterilising)
    {
        if (bioload == 0) return 100;
        if (mechanical + skimming + nitrateReacting + uvSterilising == 0) return 0;
        var inputs = new[] { mechanical, skimming, nitrateReacting, uvSterilising };
        float quality = 0;
        foreach (var i in inputs)
            quality += CurveConversion((float)i / bioload, 2) / inputs.Length;

        // Quality at or below about 0.115 maps to 0. The fourth root lifts middle values, and
        // anything above 100 is clamped.
        float result = Mathf.Pow(Mathf.Max(quality * 1.13f - 0.13f, 0), 1f / 4f);
        return Mathf.Clamp(Mathf.RoundToInt(100f * result), 0, 100);
    }

    public static float CalculateFilterPowerTwo(float para1, float para2)
    {
        // Example: 50 and 20 give 20 + CurveConversion(30, 30) / 2 = 20 + 15 / 2 = 27.5.
        float lowestPara = Mathf.Min(para2, para1);

        var p1 = CurveConversion(para1 - lowestPara, 30);
        var p2 = CurveConversion(para2 - lowestPara, 30);

        return lowestPara + (p1 + p2) / 2f;
    }

    private static float CurveConversion(float value, float curveFactor)
    {
        // A saturating curve: 0 maps to 0, curveFactor maps to half of itself, and large values
        // approach curveFactor. Example: value 30 with factor 30 gives 15.
        return value * curveFactor / (value + curveFactor);
    }

    internal bool ContainsAnyIncompatibleWithWaterType(string waterType)
    {
        foreach (var node in nodeObjects)
        {
            // Objects without salinity data are ignored. The first incompatible hosted object on
            // any node ends the search.
            if (node.mainObject.hosting.GetObjectsHostedOnMe().Any(child => child.salinity != null && !child.salinity.CanGoIn(waterType, false)))
            {
                return true;
            }
        }

        return false;
    }

    internal bool ContainsAnyWhichExclusivelyNeedWaterType(string waterType)
    {
        foreach (var node in nodeObjects)
        {
            if (node.mainObject.hosting.GetObjectsHostedOnMe().Any(child => child.salinity != null && child.salinity.CanGoIn(waterType, true)))
            {
                return true;
            }
        }

        return false;
    }

}
