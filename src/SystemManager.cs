using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The tank water systems: one node per tank and per pump, holding the totals of what the node's
/// hosted objects bring, and pools of nodes joined by pipes (a pump and the tanks it connects to),
/// whose totals give one water quality, pH and water type for all the water in them.
///
/// A tank is always in a pool, alone if nothing connects it. A pump is in the pool of the tanks it
/// connects to, and in none while it connects to no tank. The nodes (with their totals) and the
/// pools (with the uids of their nodes and their water type) are saved; Init links them back to
/// the objects and totals the pools again after loading.
/// </summary>
public class SystemManager {
    /// <summary>Every node, by the uid of its tank or pump.</summary>
    public Dictionary<int, SystemNode> nodeFromId = new Dictionary<int, SystemNode>();
    public List<SystemPool> pools = new List<SystemPool>();
    public int nextPoolUID = 1;

    [JsonIgnore]
    private Model model;

    #region Loading
    /// <summary>
    /// After loading, once every object is indexed and has its children (but before objects load
    /// their links): nodes find their objects again, pools their nodes, and pools are totalled.
    /// Tanks and pumps the save holds no node for (a map made without systems) get one here.
    /// </summary>
    public void Init(Model m) {
        model = m;
        if (nodeFromId == null) nodeFromId = new Dictionary<int, SystemNode>();
        if (pools == null) pools = new List<SystemPool>();

        // Nodes whose object is gone, or no longer a tank or pump, are dropped.
        foreach (int uid in nodeFromId.Keys.ToList()) {
            SystemNode node = nodeFromId[uid];
            ObjectData o = m.GetObjectByUID(uid);
            if (node == null || o == null || (o.tank == null && o.pump == null)) {
                nodeFromId.Remove(uid);
                continue;
            }
            node.uid = uid;
            node.mainObject = o;
            node.systemPool = null;
        }

        // A pool keeps the nodes that still exist and that no pool before it claimed.
        HashSet<int> claimed = new HashSet<int>();
        foreach (SystemPool pool in pools.ToList()) {
            if (pool == null) {
                pools.Remove(pool);
                continue;
            }
            if (pool.nodes == null) pool.nodes = new HashSet<int>();
            pool.nodes.RemoveWhere(uid => !nodeFromId.ContainsKey(uid) || !claimed.Add(uid));
            if (pool.nodes.Count == 0) {
                pools.Remove(pool);
                continue;
            }
            pool.Init(m);
            foreach (SystemNode node in pool.nodeObjects) {
                node.systemPool = pool;
            }
            nextPoolUID = Mathf.Max(nextPoolUID, pool.uid + 1);
        }

        // Missing nodes are totalled from the objects that name them as host: hosted objects are
        // only listed on their host once they load, after this.
        Dictionary<int, List<ObjectData>> childrenByHost = null;
        foreach (ObjectData o in m.objects) {
            if (o.tank == null && o.pump == null) continue;
            SystemNode node = GetNode(o);
            if (node == null) {
                if (childrenByHost == null) childrenByHost = GetChildrenByHost(m);
                node = new SystemNode(o);
                nodeFromId[o.uid] = node;
                List<ObjectData> children;
                CalculateNodeTotals(node, childrenByHost.TryGetValue(o.uid, out children) ? children : Enumerable.Empty<ObjectData>());
            }
            if (o.tank != null && node.systemPool == null) {
                if (childrenByHost == null) childrenByHost = GetChildrenByHost(m);
                List<ObjectData> children;
                string waterType = childrenByHost.TryGetValue(o.uid, out children) ? GuessWaterType(children) : null;
                SystemPool pool = NewPool(waterType);
                pool.nodes.Add(node.uid);
                pool.nodeObjects.Add(node);
                node.systemPool = pool;
            }
        }

        // Totals without telling the objects: they set themselves up after this.
        foreach (SystemPool pool in pools) {
            TotalPoolQuietly(pool);
        }
    }

    private static Dictionary<int, List<ObjectData>> GetChildrenByHost(Model m) {
        Dictionary<int, List<ObjectData>> byHost = new Dictionary<int, List<ObjectData>>();
        foreach (ObjectData o in m.objects) {
            if (o.hosting == null || o.hosting.host == 0) continue;
            List<ObjectData> list;
            if (!byHost.TryGetValue(o.hosting.host, out list)) {
                list = new List<ObjectData>();
                byHost[o.hosting.host] = list;
            }
            list.Add(o);
        }
        return byHost;
    }

    /// <summary>Freshwater when something in the tank can only live in it, else saltwater (null).</summary>
    private static string GuessWaterType(IEnumerable<ObjectData> children) {
        foreach (ObjectData child in children) {
            if (child.salinity != null && child.salinity.CanGoIn(SalinitySpec.Freshwater, true)) {
                return SalinitySpec.Freshwater;
            }
        }
        return null;
    }

    /// <summary>
    /// The same totals as SystemPool.NodeUpdated, without its SystemUpdated events, for a pool
    /// whose objects are not set up yet.
    /// </summary>
    private static void TotalPoolQuietly(SystemPool pool) {
        pool.volume = 0;
        pool.mechanical = 0;
        pool.skimming = 0;
        pool.nitrateReacting = 0;
        pool.uvSterilising = 0;
        pool.heatChill = 0;
        pool.bioload = 0;
        pool.phPower = 0;
        foreach (SystemNode node in pool.nodeObjects) {
            pool.volume += node.volume;
            pool.mechanical += node.mechanical;
            pool.skimming += node.skimming;
            pool.nitrateReacting += node.nitrateReacting;
            pool.uvSterilising += node.uvSterilising;
            pool.heatChill += node.heatChill;
            pool.bioload += node.bioload;
            pool.phPower += node.ph;
        }
        pool.currentWaterQuality = SystemPool.CalculateWQFour(pool.bioload, pool.mechanical, pool.skimming, pool.nitrateReacting, pool.uvSterilising);
    }
    #endregion

    #region Nodes
    public SystemNode GetNode(ObjectData o) {
        SystemNode node;
        if (o == null || nodeFromId == null || !nodeFromId.TryGetValue(o.uid, out node)) {
            return null;
        }
        return node;
    }

    /// <summary>The pool of the tank or pump; null for a pump that connects to no tank, or for
    /// anything else.</summary>
    public SystemPool GetPoolByNodeObject(ObjectData o) {
        SystemNode node = GetNode(o);
        return node == null ? null : node.systemPool;
    }

    /// <summary>
    /// A new tank or pump gets its node, totalled from what it holds; a tank also gets a pool of
    /// its own (saltwater until something says otherwise).
    /// </summary>
    public void CreateSystemNode(ObjectData o) {
        if (model == null) model = o.model;
        SystemNode node = GetNode(o);
        if (node == null) {
            node = new SystemNode(o);
            nodeFromId[o.uid] = node;
        }
        node.mainObject = o;
        CalculateNodeTotals(node, o.hosting != null ? o.hosting.GetObjectsHostedOnMe() : Enumerable.Empty<ObjectData>());
        if (o.tank != null && node.systemPool == null) {
            // Quietly: the new tank holds nothing yet and is still being created.
            SystemPool pool = NewPool(null);
            MoveNodes(new[] { node }, null, pool);
            TotalPoolQuietly(pool);
        }
    }

    /// <summary>
    /// Something the tank or pump holds changed (added, removed, grown, broken, fixed): its node is
    /// totalled again, then its pool. Anything that has no node (a host that is not a tank or
    /// pump) is ignored.
    /// </summary>
    public void UpdateSystemNode(ObjectData o) {
        SystemNode node = GetNode(o);
        if (node == null) return;
        CalculateNodeTotals(node, o.hosting != null ? o.hosting.GetObjectsHostedOnMe() : Enumerable.Empty<ObjectData>());
        if (node.systemPool != null) {
            node.systemPool.NodeUpdated();
        }
        else {
            o.Do(Events.SystemUpdated);
        }
    }

    /// <summary>The object leaves the model: its node goes, and its pool with it if it was the last
    /// node; the nodes left behind are split up if they no longer connect.</summary>
    public void RemoveSystemNode(ObjectData o) {
        SystemNode node = GetNode(o);
        if (node == null) return;
        SystemPool pool = node.systemPool;
        if (pool != null) {
            MoveNodes(new[] { node }, pool, null);
            Regroup(pool, true);
        }
        nodeFromId.Remove(o.uid);
    }

    /// <summary>
    /// The totals of what the node's hosted objects bring. Heating counts up and chilling down,
    /// alkaline up and acid down; animals take up space (biosize) and load the water (bioload).
    /// </summary>
    private void CalculateNodeTotals(SystemNode node, IEnumerable<ObjectData> children) {
        ObjectData o = node.mainObject;
        node.volume = o.tank != null ? o.tank.GetVolume() : 0;
        node.biosize = 0;
        node.bioload = 0;
        node.mechanical = 0;
        node.skimming = 0;
        node.nitrateReacting = 0;
        node.uvSterilising = 0;
        node.heatChill = 0;
        node.ph = 0;
        node.light = 0;
        foreach (ObjectData child in children) {
            if (child == null || !child.isAlive) continue;
            if (child.animal != null) {
                node.biosize += child.animal.sizeForCapacity;
                node.bioload += child.animal.GetBioload();
            }
            if (child.chemistry != null) {
                ChemistryData chemistry = child.chemistry;
                node.mechanical += chemistry.GetMechanical();
                node.skimming += chemistry.GetSkimming();
                node.nitrateReacting += chemistry.GetNitrateReacting();
                node.uvSterilising += chemistry.GetUVSterilising();
                node.heatChill += chemistry.GetHeating() - chemistry.GetChilling();
                node.ph += child.GetSpec().chemistry.GetAlkaline(child.model) - chemistry.GetAcid();
                node.light += chemistry.GetLight();
            }
        }
    }
    #endregion

    #region Pools
    private SystemPool NewPool(string waterType) {
        SystemPool pool = new SystemPool(nextPoolUID++);
        pool.waterType = waterType;
        pool.Init(model);
        pools.Add(pool);
        return pool;
    }

    /// <summary>A pool that has lost its last node (SystemPool.RemoveNode) or is merged away.</summary>
    public void RemoveSystemPool(SystemPool pool) {
        pools.Remove(pool);
        foreach (SystemNode node in pool.nodeObjects) {
            if (node.systemPool == pool) {
                node.systemPool = null;
            }
        }
    }

    /// <summary>
    /// Moves nodes between pools (either may be null) without recounting: the caller totals the
    /// pools once all have moved, so no object hears of a half-moved system.
    /// </summary>
    private static void MoveNodes(IEnumerable<SystemNode> nodes, SystemPool from, SystemPool to) {
        foreach (SystemNode node in nodes.ToList()) {
            if (from != null) {
                from.nodes.Remove(node.uid);
                from.nodeObjects.Remove(node);
            }
            if (to != null) {
                to.nodes.Add(node.uid);
                to.nodeObjects.Add(node);
            }
            node.systemPool = to;
        }
    }

    /// <summary>Totals the pool and tells its objects, or removes it if it has no node left.</summary>
    private void FinishPool(SystemPool pool) {
        if (pool.nodes.Count == 0) {
            RemoveSystemPool(pool);
        }
        else {
            pool.NodeUpdated();
        }
    }

    /// <summary>
    /// Splits the pool into the groups of nodes that pipes still join: the biggest group with a
    /// tank keeps the pool, every other group with a tank gets a new pool of the same water, and a
    /// pump left with no tank belongs to no pool. With changed, the pool is totalled again even
    /// when it stays whole.
    /// </summary>
    private void Regroup(SystemPool pool, bool changed) {
        List<List<SystemNode>> groups = GetConnectedGroups(pool);
        List<SystemNode> keep = null;
        foreach (List<SystemNode> group in groups) {
            if (HasTank(group) && (keep == null || group.Count > keep.Count)) {
                keep = group;
            }
        }
        if (keep != null && keep.Count == pool.nodes.Count) {
            if (changed) pool.NodeUpdated();
            return;
        }

        List<SystemPool> newPools = new List<SystemPool>();
        List<SystemNode> poolless = new List<SystemNode>();
        foreach (List<SystemNode> group in groups) {
            if (group == keep) continue;
            if (HasTank(group)) {
                SystemPool newPool = NewPool(pool.waterType);
                MoveNodes(group, pool, newPool);
                newPools.Add(newPool);
            }
            else {
                MoveNodes(group, pool, null);
                poolless.AddRange(group);
            }
        }
        FinishPool(pool);
        foreach (SystemPool newPool in newPools) {
            newPool.NodeUpdated();
        }
        foreach (SystemNode node in poolless) {
            node.mainObject.Do(Events.SystemUpdated);
        }
    }

    private static bool HasTank(List<SystemNode> group) {
        foreach (SystemNode node in group) {
            if (node.mainObject.tank != null) return true;
        }
        return false;
    }

    /// <summary>
    /// The groups of the pool's nodes that pipes join, each pump to the tanks it connects to, in
    /// uid order so the outcome doesn't depend on set order.
    /// </summary>
    private List<List<SystemNode>> GetConnectedGroups(SystemPool pool) {
        Dictionary<SystemNode, List<SystemNode>> links = new Dictionary<SystemNode, List<SystemNode>>();
        List<SystemNode> ordered = pool.nodeObjects.OrderBy(n => n.uid).ToList();
        foreach (SystemNode node in ordered) {
            links[node] = new List<SystemNode>();
        }
        foreach (SystemNode node in ordered) {
            PumpData pump = node.mainObject.pump;
            if (pump == null || pump.connectedToUID == null) continue;
            foreach (int uid in pump.connectedToUID) {
                SystemNode other;
                if (nodeFromId.TryGetValue(uid, out other) && other.systemPool == pool && other != node) {
                    links[node].Add(other);
                    links[other].Add(node);
                }
            }
        }

        List<List<SystemNode>> groups = new List<List<SystemNode>>();
        HashSet<SystemNode> seen = new HashSet<SystemNode>();
        foreach (SystemNode start in ordered) {
            if (!seen.Add(start)) continue;
            List<SystemNode> group = new List<SystemNode>();
            Queue<SystemNode> toVisit = new Queue<SystemNode>();
            toVisit.Enqueue(start);
            while (toVisit.Count > 0) {
                SystemNode node = toVisit.Dequeue();
                group.Add(node);
                foreach (SystemNode next in links[node]) {
                    if (seen.Add(next)) toVisit.Enqueue(next);
                }
            }
            groups.Add(group);
        }
        return groups;
    }
    #endregion

    #region Pipes
    /// <summary>
    /// A pump connects to its first tank: it joins the tank's pool. A pump whose hosted equipment
    /// needs one water turns the pool to that water (PumpData.CanConnectTo only allows it when
    /// nothing in the pool minds).
    /// </summary>
    public void AddPumpToTankPool(ObjectData pump, ObjectData tank) {
        SystemNode pumpNode = GetNode(pump);
        SystemPool tankPool = GetTankPool(tank);
        if (pumpNode == null || tankPool == null) return;
        if (pumpNode.systemPool != null) {
            // Still in a pool: joins the two as for a further tank.
            MergePools(pumpNode.systemPool, tankPool);
            return;
        }
        string pumpWaterType = pump.pump != null ? pump.pump.GetPumpWaterType() : string.Empty;
        MoveNodes(new[] { pumpNode }, null, tankPool);
        tankPool.NodeUpdated();
        if (pumpWaterType != string.Empty && pumpWaterType != tankPool.waterType) {
            tankPool.SetWaterType(pumpWaterType);
        }
    }

    /// <summary>
    /// A pump already in a pool connects to another tank: the tank's pool joins the pump's.
    /// </summary>
    public void AddExtraTankToPumpPool(ObjectData pump, ObjectData tank) {
        SystemNode pumpNode = GetNode(pump);
        if (pumpNode == null) return;
        if (pumpNode.systemPool == null) {
            AddPumpToTankPool(pump, tank);
            return;
        }
        SystemPool tankPool = GetTankPool(tank);
        if (tankPool == null) return;
        MergePools(pumpNode.systemPool, tankPool);
    }

    /// <summary>
    /// The other pool's nodes join the kept pool. The joined water keeps the kept pool's type if
    /// nothing from the other pool minds it, else takes the other's type if nothing in the kept
    /// pool minds that (PumpData.CanConnectTo allows no other case).
    /// </summary>
    private void MergePools(SystemPool kept, SystemPool other) {
        if (kept == other) return;
        string waterType = kept.waterType;
        if (other.waterType != kept.waterType
            && other.ContainsAnyIncompatibleWithWaterType(kept.waterType)
            && !kept.ContainsAnyIncompatibleWithWaterType(other.waterType)) {
            waterType = other.waterType;
        }
        bool waterChanges = other.waterType != kept.waterType;
        MoveNodes(other.nodeObjects, other, kept);
        RemoveSystemPool(other);
        kept.waterType = waterType;
        kept.NodeUpdated();
        if (waterChanges) {
            // Refreshes the look of every tank, as one side or the other changes water.
            kept.SetWaterType(waterType);
        }
    }

    /// <summary>The tank's pool, made if it somehow has none; null when the object is no tank.</summary>
    private SystemPool GetTankPool(ObjectData tank) {
        SystemNode node = GetNode(tank);
        if (node == null && tank != null && tank.tank != null) {
            CreateSystemNode(tank);
            node = GetNode(tank);
        }
        if (node == null) return null;
        if (node.systemPool == null && tank.tank != null) {
            SystemPool pool = NewPool(null);
            MoveNodes(new[] { node }, null, pool);
            pool.NodeUpdated();
        }
        return node.systemPool;
    }

    /// <summary>
    /// The pump leaves the world: it leaves its pool (its links are already cleared), and its
    /// former tanks are regrouped by PumpData through CheckLimbStillPartOfPool.
    /// </summary>
    public void DisconnectPumpFromPool(ObjectData pump) {
        SystemNode node = GetNode(pump);
        if (node == null || node.systemPool == null) return;
        SystemPool pool = node.systemPool;
        MoveNodes(new[] { node }, pool, null);
        FinishPool(pool);
        pump.Do(Events.SystemUpdated);
    }

    /// <summary>
    /// A pipe into or out of this tank or pump went: if its pool no longer hangs together it is
    /// split, so each part totals its own water.
    /// </summary>
    public void CheckLimbStillPartOfPool(ObjectData o) {
        SystemNode node = GetNode(o);
        if (node == null || node.systemPool == null) return;
        Regroup(node.systemPool, false);
    }

    /// <summary>
    /// The tank leaves the world: every pump lets go of it, and it ends alone in a pool of its own
    /// that keeps its water type.
    /// </summary>
    public void SystemNodeDisconnectedFromEverything(ObjectData tank) {
        SystemNode node = GetNode(tank);
        if (node == null) return;
        SystemPool pool = node.systemPool;
        if (pool != null) {
            foreach (SystemNode other in pool.nodeObjects.ToList()) {
                PumpData pump = other.mainObject.pump;
                if (pump != null && pump.connectedToUID != null && pump.connectedToUID.Contains(tank.uid)) {
                    other.mainObject.Do(Events.DisconnectObjectFromConnector, tank);
                }
            }
        }

        pool = node.systemPool;
        if (pool == null) {
            if (tank.tank != null) GetTankPool(tank);
        }
        else if (pool.nodes.Count > 1) {
            SystemPool own = NewPool(pool.waterType);
            MoveNodes(new[] { node }, pool, own);
            Regroup(pool, true);
            own.NodeUpdated();
        }
    }

    /// <summary>The pipes drawn to and from the object go (drawn by the pipe connector tool).</summary>
    public void RemoveLines(ObjectData o) {
        RenderThread.Do(() => {
            PipeConnectorTool tool = PipeConnectorTool.instance;
            if (tool != null) {
                tool.RemoveLineAssociatedWith(o);
            }
        });
    }
    #endregion

    #region Water
    /// <summary>The water quality of the tank's pool, 0 to 100; 0 with no tank or pool.</summary>
    public int GetWaterQualityOfTank(ObjectData tank) {
        SystemPool pool = GetPoolByNodeObject(tank);
        return pool == null ? 0 : Mathf.RoundToInt(pool.currentWaterQuality);
    }

    /// <summary>
    /// How far the pool's pH lies outside what the pH types accept, as a share of its volume: 0
    /// when it suits them (or there is no water to judge).
    /// </summary>
    public float GetPhDifferencePercentage(ObjectData tank, List<string> canLiveIn) {
        SystemPool pool = GetPoolByNodeObject(tank);
        if (pool == null || pool.volume <= 0 || canLiveIn == null) {
            return 0;
        }
        return pool.GetPhDifferencePercentage(canLiveIn);
    }

    /// <summary>The water of the pool: null for saltwater, "freshwater" for freshwater.</summary>
    public string GetWaterType(ObjectData o) {
        SystemPool pool = GetPoolByNodeObject(o);
        return pool == null ? null : pool.waterType;
    }

    /// <summary>The whole pool of the tank or pump turns to the water (null for saltwater).</summary>
    public void SetWaterType(ObjectData o, string waterType) {
        SystemPool pool = GetPoolByNodeObject(o);
        if (pool == null) return;
        pool.SetWaterType(waterType);
    }
    #endregion
}
