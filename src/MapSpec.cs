/*
 * Parses a text grid held in map into tile coordinate sets keyed by rotation and character, then
 * answers placement queries from those sets. Load must run first: it scans the string once to find
 * the 'o' origin, then scans again to file each non-delimiter character's coordinate relative to
 * that origin under all four quarter-turn rotations, recording heights, cost and bounds. The Get
 * and Cycle methods read those sets by angle and code, either filling a pooled HashSet or yielding
 * lazily. The accessibility methods filter those results against a Model's pathfinding, immobile
 * occupants and height levels. RemoveColumnsAt and RemoveRowsAt edit the map string itself.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class MapSpec : AbstractObjectSpec {
    /// <summary>
    /// Rows are separated by '\n'. A space is an empty column, and a tab is skipped without taking
    /// a column.
    /// </summary>
    public string                                              map;

    /// <summary>
    /// Characters listed here expand into several codes with a facing, heights and cost. Load
    /// copies them into multiCodeDic keyed by code, so a later entry with the same code replaces an
    /// earlier one.
    /// </summary>
    public MultiCode[]                                           multiCodes;

    [JsonIgnore]
    public  AutoDictionary<int, AutoDictionary<char, HashSet<Coord>>> mapCoords;

    [JsonIgnore]
    public AutoDictionary<int, AutoDictionary<char, HashSet<CoordAngle>>> mapCoordAngles;

    [JsonIgnore]
    public AutoPrimitiveDictionary<Coord, float> sceneryHeightMap;

    [JsonIgnore]
    public Dictionary<Coord, int> walkHeightMap;

    [JsonIgnore]
    private int minM;
    [JsonIgnore]
    private int minN;
    [JsonIgnore]
    private int maxM;
    private int maxN;

    [JsonIgnore]
    private int cost;

    /// <summary>
    /// An 'o' tile with no multi-code entry is filed under this code as well as under 'o' itself.
    /// </summary>
    public char originChar = 'x';

    [JsonIgnore]
    public Dictionary<char, MultiCode> multiCodeDic = new Dictionary<char, MultiCode>();

    [JsonIgnore]
    public static HashSet<char> UsedChars = new HashSet<char>();
    
    /// <summary>
    /// One map character that stands for several codes. A tile bearing code is filed under every
    /// entry of chars, with angle added to the rotation to give its facing. sceneryHeight,
    /// walkHeight and cost apply to that tile once.
    /// </summary>
    public class MultiCode {
        public char code;
        public char[] chars;
        public int angle;
        public float sceneryHeight;
        public int walkHeight;
        public int cost;
    }

    /// <summary>
    /// Does nothing when map is null. Worked example: for "ab\n o", 'o' sits at column 1 of the
    /// second row (y -1), so 'a' lands at (-1,1), 'b' at (0,1) and the origin at (0,0).
    /// </summary>
    public override void Load(ObjectSpec spec) {
        if(map == null)
            return;

        if(multiCodes != null) {
            for(int i=0;i<multiCodes.Length;i++) {
                multiCodeDic[multiCodes[i].code] = multiCodes[i];
            }
        } 

        mapCoords = new AutoDictionary<int, AutoDictionary<char, HashSet<Coord>>>();
        mapCoordAngles = new AutoDictionary<int, AutoDictionary<char, HashSet<CoordAngle>>>();
        sceneryHeightMap = new AutoPrimitiveDictionary<Coord, float>();
        walkHeightMap = new Dictionary<Coord, int>();
        // Fallback scenery height for tiles left at 0: the container's lower y bound, or 0 when
        // there is no container.
        float maxHeight = spec.container == null? 0: spec.container.min.y;
        int originX = 0;
        int originY = 0;
        bool findingOrigin = true;
        // The first pass only looks for the origin and breaks out when it finds it; restart then
        // starts a second pass that files tiles. Without an 'o', the single pass files nothing and
        // the warning below fires.
        bool restart = true;

        while(restart) {
            restart = false;

            //  Find origin coordinate.
            int currentX = 0;
            int currentY = 0;

            foreach(char c in map) {

                // delimiters
                if(c == '\t')
                    continue;
                else if(c == '\n') {
                    currentX = 0;
                    // Y falls by one per line, so lower rows get more negative offsets.
                    currentY--;
                    continue;
                }
                else if(c == ' ') {
                    currentX++;
                    continue;
                }

                // main stuff
                else if(c == 'o') {
                    if(findingOrigin) {
                        originX = currentX;
                        originY = currentY;
                        findingOrigin = false;
                        // Rescan from the start, because characters before the origin were passed
                        // before its position was known.
                        restart = true;
                        break;
                    }

                    Coord co = new Coord(currentX-originX, currentY-originY);

                    // Each tile is stored four times, once per quarter turn, so lookups at any
                    // multiple of 90 degrees need no later rotation.
                    for(int i=0; i<360; i+=90) {

                        if(multiCodeDic.ContainsKey(c)) {
                            for(int ii=0; ii<multiCodeDic[c].chars.Length; ii++) {

                                // A multi-code whose chars contain 'x' but no 'W' is also filed
                                // under 'w', with the same facing.
                                if(multiCodeDic[c].chars[ii] == 'x' && 
                                    ! multiCodeDic[c].chars.Contains('W') ) {
                                    mapCoords[i]['w'].Add(co.Rotate(i));
                                    mapCoordAngles[i]['w'].Add(new CoordAngle(co.Rotate(i), (multiCodeDic[c].angle + i) % 360));
                                }

                                mapCoords[i][multiCodeDic[c].chars[ii]].Add(co.Rotate(i));
                                mapCoordAngles[i][multiCodeDic[c].chars[ii]].Add(new CoordAngle(co.Rotate(i), (multiCodeDic[c].angle + i) % 360));
                            }

                            // set only for single character scenery per tile. Could be adapted to
                            // scenery models or wands.
                            // The no 0 check only adds walkheightmaps and sceneryheightmaps on first 
                            // iteration so that 0 rotations are fast and rhs don't have to calculate cost.
                            if(i==0) {
                                sceneryHeightMap[co] = multiCodeDic[c].sceneryHeight;
                                if( multiCodeDic[c].walkHeight != 0)
                                    walkHeightMap[co] = multiCodeDic[c].walkHeight;

                                if( multiCodeDic[c].cost != 0)
                                    cost += multiCodeDic[c].cost;
                            }
                            
                        }
                        else {
                            // A plain 'o' without a multi-code is also filed under originChar,
                            // facing 0.
                            mapCoords[i][originChar].Add(co.Rotate(i));
                            mapCoordAngles[i][originChar].Add(new CoordAngle(co.Rotate(i), 0));
                        }

                        mapCoords[i][c].Add(co.Rotate(i));
                        mapCoordAngles[i][c].Add(new CoordAngle(co.Rotate(i), 0));

                        // This runs after any multi-code height is written, so a tile still
                        // reading 0 takes maxHeight.
                        if(sceneryHeightMap[co] == 0)
                            sceneryHeightMap[co] = maxHeight;

                    }
                    // This branch advances the column itself, because continue skips the shared
                    // increment at the end of the loop.
                    currentX++;

                    continue;
                }
                else if(findingOrigin) {
                    // During the origin search, characters only count columns.
                    currentX++;
                    continue;
                }
                else {
                    // Same filing as the 'o' branch, minus the originChar entry.
                    Coord co = new Coord(currentX-originX, currentY-originY);
                    for(int i=0; i<360; i+=90) {
                        if(multiCodeDic.ContainsKey(c)) {
                            for(int ii=0; ii<multiCodeDic[c].chars.Length; ii++) {
                                if(multiCodeDic[c].chars[ii] == 'x' && 
                                    ! multiCodeDic[c].chars.Contains('W')) {
                                    mapCoords[i]['w'].Add(co.Rotate(i));
                                    mapCoordAngles[i]['w'].Add(new CoordAngle(co.Rotate(i), (multiCodeDic[c].angle + i) % 360));

                                }
                                mapCoords[i][multiCodeDic[c].chars[ii]].Add(co.Rotate(i));
                                mapCoordAngles[i][multiCodeDic[c].chars[ii]].Add(new CoordAngle(co.Rotate(i), (multiCodeDic[c].angle + i) % 360));

                            }
                            if(i==0) {
                                
                                sceneryHeightMap[co] = multiCodeDic[c].sceneryHeight;

                                if(multiCodeDic[c].walkHeight != 0)
                                    walkHeightMap[co] = multiCodeDic[c].walkHeight;

                                if(multiCodeDic[c].cost != 0)
                                    cost += multiCodeDic[c].cost;
                            }
                        }
                        mapCoords[i][c].Add(co.Rotate(i));
                        mapCoordAngles[i][c].Add(new CoordAngle(co.Rotate(i), 0));
                        if(sceneryHeightMap[co] == 0)
                            sceneryHeightMap[co] = maxHeight;
                    }
                }
                currentX++;
            }
        }
        if(findingOrigin) {
            Debug.LogWarning("Warning: {0}.map does not have an origin.".Insert(spec.id));
        }

        // Bounds use only rotation 0 across every code, so GetWidth and GetHeight describe the
        // unrotated layout.
        foreach(var kvp in mapCoords[0]) {
            foreach(Coord co in kvp.Value) {
                minM = Mathf.Min(minM,co.m);
                minN = Mathf.Min(minN,co.n);
                maxM = Mathf.Max(maxM,co.m);
                maxN = Mathf.Max(maxN,co.n);
            }
        }


    }

    

    /// <summary>
    /// Gives the object a MapData if it has none; an existing one is kept.
    /// </summary>
    public override void CreateData(ObjectData o) {
        if(o.map == null)
            o.map = new MapData();
    }


    public int GetWidth() {
        // Counts columns inclusively: m running from -2 to 3 gives 3 - (-2) + 1 = 6.
        return maxM - minM + 1;
    }
 
    public int GetHeight() {
        // Counts rows inclusively in the same way, over n.
        return maxN - minN + 1;
    }

    /// <summary>
    /// Wraps the single code in an array and forwards the call, so the result is a pooled set.
    /// </summary>
    public HashSet<Coord> GetCoords(int angle, char code, Coord offset = null) {
        return GetCoords(angle, new char[]{code}, offset);
    }

    /// <summary>
    /// Yields lazily without building a set, so a coordinate filed under two of the codes is
    /// yielded twice. The angle is reduced mod 360, and Load fills only 0, 90, 180 and 270.
    /// </summary>
    public IEnumerable<Coord> CycleCoords(int angle, char[] codes, Coord offset = null) {
        for(int i=0; i<codes.Length; i++) {
            foreach(Coord v in mapCoords[Utility.Mod(angle, 360)][codes[i]]) {
                if(offset != null)
                    yield return v + offset;
                else
                    yield return v;
            }
        }
    }

    public IEnumerable<Coord> CycleCoords(int angle, char code, Coord offset = null) {
            foreach(Coord v in mapCoords[Utility.Mod(angle, 360)][code]) {
                if(offset != null)
                    yield return v + offset;
                else
                    yield return v;
            }
    }

    /// <summary>
    /// Fills a pooled set, so duplicates across codes collapse. The caller owns the set and can
    /// hand it back with ReturnToHashSetPool, as GetCoordsAdjacentToExcluding does. The offset is
    /// added after rotation.
    /// </summary>
    public HashSet<Coord> GetCoords(int angle, char[] codes, Coord offset = null) {
        var hs = HashSetPool<Coord>.GetHashSet();
        if(offset == null) {
            for(int i=0; i<codes.Length; i++) {
                hs.UnionWithNoAlloc(mapCoords[Utility.Mod(angle, 360)][codes[i]]);
            }
        }
        else {
            for(int i=0; i<codes.Length; i++) {
                foreach(Coord v in mapCoords[Utility.Mod(angle, 360)][codes[i]]) {
                    hs.Add(v + offset);
                }
            }
        }
        return hs;
    }

    internal bool HasAtLeastOne(char code) {
        // Counts tiles at rotation 0.
        return Count(code) > 0;
    }

    public HashSet<CoordAngle> GetCoordsWithAngle(int angle, char code, Coord offset = null) {
        return GetCoordsWithAngle(angle, new char[]{code}, offset);
    }

    /// <summary>
    /// Mirrors GetCoords for faced entries; the result is also a pooled set that the caller owns.
    /// </summary>
    public HashSet<CoordAngle> GetCoordsWithAngle(int angle, char[] codes, Coord offset = null) {
        //  More expensive function. Probably don't use this
        var hs = HashSetPool<CoordAngle>.GetHashSet();

        if(offset == null) {
            for(int i=0; i<codes.Length; i++) {
                hs.UnionWithNoAlloc(mapCoordAngles[Utility.Mod(angle, 360)][codes[i]]);
            }
        }
        else {
            for(int i=0; i<codes.Length; i++) {
                foreach(var c in mapCoordAngles[Utility.Mod(angle, 360)][codes[i]]) {
                        hs.Add(c.Offset(offset));

                }
            }
        }
        return hs;
    }
    
    /// <summary>
    /// Lazy counterpart of GetCoordsWithAngle; an entry shared by two codes is yielded once per
    /// code.
    /// </summary>
    public IEnumerable<CoordAngle> CycleCoordsWithAngle(int angle, char[] codes, Coord offset = null) {
        if(offset == null) {
            for(int i=0; i<codes.Length; i++) {
                foreach(CoordAngle c in mapCoordAngles[Utility.Mod(angle, 360)][codes[i]]) {
                        yield return c;
                }
            }
        }
        else {
            for(int i=0; i<codes.Length; i++) {
                foreach(CoordAngle c in mapCoordAngles[Utility.Mod(angle, 360)][codes[i]]) {
                        yield return c.Offset(offset);

                }
            }
        }

    }

    /// <summary>
    /// Single-code form of the lazy faced lookup.
    /// </summary>
    public IEnumerable<CoordAngle> CycleCoordsWithAngle(int angle, char code, Coord offset = null) {
        if(offset == null) {
            foreach(CoordAngle c in mapCoordAngles[Utility.Mod(angle, 360)][code]) {
                    yield return c;
            }
        }
        else {
                foreach(CoordAngle c in mapCoordAngles[Utility.Mod(angle, 360)][code]) {
                        yield return c.Offset(offset);

                }
        }

    }

    /// <summary>
    /// Collects the four neighbours of each required tile via AdjacentByAngle at 0, 90, 180 and
    /// 270, dropping any whose coordinate is an excluded tile. Returns null, not an empty set, when
    /// no tile has a required code.
    /// </summary>
    public HashSet<CoordAngle> GetCoordsAdjacentToExcluding(int angle, char[] req, char[] exclude, Coord offset = null) {
        var reqHs = GetCoords(angle, req);
        if(reqHs.Count == 0)
            return null;
        var excludeHs = GetCoords(angle, exclude);
        var hs = HashSetPool<CoordAngle>.GetHashSet();
        foreach(var c in reqHs) {
            for(int i=0; i<=270; i+=90) {
                CoordAngle j = c.AdjacentByAngle(i);
                // Exclusion is tested before the offset is applied, while both sets are still in
                // map space; the offset only shifts the neighbours that are kept.
                if(! excludeHs.Contains(j.coord)) {
                    if(offset == null) {
                        hs.Add(j);
                    }
                    else {
                        hs.Add(new CoordAngle(j.coord + offset, j.angle));
                    }
                }
            }
        }
        // Both temporary sets go back to the pool, leaving only hs for the caller.
        reqHs.ReturnToHashSetPool();
        excludeHs.ReturnToHashSetPool();
        return hs;
    }

    // Don't use this for anything that needs to be in use in the main loop
    internal HashSet<CoordAngle> GetAccessibleCoords(Model m, char code, int angle, Coord offset, bool checkHeight, int accessHeight, ObjectData thisObject = null) {
        // The result is a pooled set, which the filters below shrink in place.
        HashSet<CoordAngle> cal = GetCoordsWithAngle(angle, code, offset);
        accessHeight *=2; // because heightlevels are halved to make heightlevel overlay 1:1 with scenery overlay

        //  Create separate 'delete list'
        HashSet<CoordAngle> deletes = HashSetPool<CoordAngle>.GetHashSet();
        // Temporarily Add all hashset members to delete list.
        deletes.UnionWithNoAlloc(cal);
        // The loop walks the copy, so removing from cal does not change the set being enumerated.
        foreach(var c in deletes) {
            // Iterate through the delete list, remove all unwalkable or map occupied, remove from main list.
            if(!m.pathfinding.IsWalkable(c)) {
                cal.Remove(c);

            }
            else {
                ObjectData occupier = m.GetImmobileObjectAtEdge(Utility.GetEdgeCoordAngleFromAccessCoordAngle(c));
                if(occupier != null && occupier != thisObject) {
                    cal.Remove(c);
                }
                else if(checkHeight) {

                    // last part is height logic
                    var ch = m.GetHeightLevel(c.coord) - accessHeight;
                    // Keeps height levels from accessHeight*2 to accessHeight*2 + 2. With
                    // accessHeight 1, level 3 gives ch 1 and stays, while level 5 gives 3 and
                    // level 1 gives -1, so both are removed.
                    if(ch > 2 || ch < 0)
                        cal.Remove(c);
                }
            }
        }
        
        //  Return the delete list to the pool.
        ExtensionMethods.ReturnToHashSetPool(deletes);
        
        return cal;
    }

    /// <summary>
    /// Applies the same walkable, occupant and height filters as GetAccessibleCoords. It streams
    /// the candidates and collects survivors in a new List, shuffled with the model's RandomRange.
    /// </summary>
    internal List<CoordAngle> GetRandomisedAccessibleCoords(Model m, char code, int angle, Coord offset, bool checkHeight, int accessHeight, ObjectData thisObject = null) {
        List<CoordAngle> cal = new List<CoordAngle>();
        accessHeight *=2; // because heightlevels are halved to make heightlevel overlay 1:1 with scenery overlay


        foreach(var c in CycleCoordsWithAngle(angle, code, offset)) {
            if(!m.pathfinding.IsWalkable(c)) {
                continue;
            }
            else {
                var edge = Utility.GetEdgeCoordAngleFromAccessCoordAngle(c);
                ObjectData occupier = m.GetImmobileObjectAtEdge(edge);
                if(occupier != null && occupier != thisObject) {
                    continue;
                }
                else if(checkHeight) {

                    // last part is height logic
                    var ch = m.GetHeightLevel(c.coord) - accessHeight;
                    if(ch > 2 || ch < 0)
                        continue;
                }
                cal.Add(c);
            }
        }
        cal.Shuffle(m.RandomRange);

        return cal;
    }

    /// <summary>
    /// Applies the same filters but stops at the first coordinate that passes. Returns false when
    /// none pass or the code has no tiles.
    /// </summary>
    internal bool IsAccessibleCoord(Model m, char code, int angle, Coord offset, bool checkHeight, int accessHeight, ObjectData thisObject = null) {
        accessHeight *=2; // because heightlevels are halved to make heightlevel overlay 1:1 with scenery overlay
        bool b = false;
        
        foreach(var c in CycleCoordsWithAngle(angle, code, offset)) {
            if(!m.pathfinding.IsWalkable(c)) {
                continue;
            }
            else {
                var edge = Utility.GetEdgeCoordAngleFromAccessCoordAngle(c);
                ObjectData occupier = m.GetImmobileObjectAtEdge(edge);
                if(occupier != null && occupier != thisObject) {
                    continue;
                }
                else if(checkHeight) {

                    // last part is height logic
                    var ch = m.GetHeightLevel(c.coord) - accessHeight;
                    if(ch > 2 || ch < 0)
                        continue;
                }
            }
            // Reached only when every filter passed, because each failure continues the loop.
            b = true;
            break;
        }
        return b;
    }

    /// <summary>
    /// Deletes characters of the map string whose column offset from the origin matches where; the
    /// coordinate sets built by Load are not touched. A first pass finds the origin column, then
    /// the scan restarts.
    /// </summary>
    internal void RemoveColumnsAt(int[] where) {
        
        int originX = 0;
        bool findingOrigin = true;
        bool restart = true;

        while(restart) {
            restart = false;
            int currentX = 0;
            int whereIndex = 0;

            //  Find origin coordinate.
            for(int i=0; i<map.Length; i++) {
                    
                char c = map[i];

                // delimiters
                if(c == '\t')
                    continue;
                else if(c == '\n') {
                    currentX = 0;
                    // whereIndex resets for each row, so the same list applies to every row.
                    whereIndex = 0;
                    continue;
                }
                else if(c == ' ') {
                    currentX++;
                    continue;
                }

                // main stuff
                else if(c == 'o') {
                    if(findingOrigin) {
                        originX = currentX;
                        findingOrigin = false;
                        restart = true;
                        break;
                    }
                    currentX++;
                    continue;
                }
                else {
                    if(!findingOrigin) {
                        // where is read in order, and the index moves on only when a character in
                        // that column is deleted, so entries must be ascending offsets. Spaces and
                        // 'o' are never deleted.
                        if(whereIndex < where.Length && currentX - originX == where[whereIndex]) {
                            map = map.Remove(i, 1);
                            // Step back so the loop's i++ revisits this index, which now holds the
                            // next character. currentX still advances, because the deleted
                            // character used up that column.
                            i--;
                            whereIndex++;
                        }
                    }
                    currentX++;

                }
                
            }
        }
    }

    /// <summary>
    /// Deletes whole rows whose offset from the origin row matches where, including their spaces
    /// and trailing newline. 'o' and tabs survive.
    /// </summary>
    internal void RemoveRowsAt(int[] where) {
        int originY = 0;
        bool findingOrigin = true;
        int rowCount = 0;
        bool restart = true;

        while(restart) {
            restart = false;
            int currentY = 0;

            //  Find origin coordinate.
            for(int i=0; i<map.Length; i++) {
                    
                char c = map[i];

                // delimiters
                if(c == '\t')
                    continue;
                else if(c == '\n') {

                    if(!findingOrigin) {
                        if(rowCount < where.Length)
                            if(currentY - originY == where[rowCount]) {
                                map = map.Remove(i, 1);
                                rowCount++;
                                i--;
                            }
                    }
                    // currentY still drops after a deleted newline, so the next row keeps its own
                    // offset even though its text now follows on the same line.
                    currentY--;
                    continue;
                }
                else if(c == ' ') {
                    if(!findingOrigin) {
                        if(rowCount < where.Length)
                            if(currentY - originY == where[rowCount]) {
                                
                                map = map.Remove(i, 1);
                                i--;
                            }
                    }
                    continue;
                }

                // main stuff
                else if(c == 'o') {
                    if(findingOrigin) {
                        originY = currentY;
                        findingOrigin = false;
                        restart = true;
                        break;
                    }
                    continue;
                }

                // Any other character on a matching row is deleted.
                if( ! findingOrigin) {
                    if(rowCount < where.Length)
                        if(currentY - originY == where[rowCount]) {
                        
                            map = map.Remove(i, 1);
                            i--;
                        }
                }
                
            }
        }
    }

    internal bool CanBeInaccessible() {
        // True when the unrotated map has at least one 'c' tile.
        return Count('c') > 0;
    }

    public int GetCost()
    {
        // Total accumulated by Load; see the cost field.
        return cost;
    }

    public int Count(char c ) {
        // Reads rotation 0 only.
        return mapCoords[0][c].Count;
    }
}
