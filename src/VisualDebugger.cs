/*
 * Draws debug overlays in the world: highlight objects on grid cells, edges and points, and
 * floating text for numbers. Every highlight is kept in occupyHighlights and every text in
 * floatTexts, so ResetHighlights and ResetTexts can remove the previous drawing before a redraw.
 * Several methods read the model on ModelThread, copy the data they need there, and then draw from
 * that copy inside RenderThread.Do. The other methods read the model directly from the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VisualDebugger {
	bool showReservedCoords;
	/// <summary>
	/// UID of the object whose sector visit counts are shown; set to 0 once that object is no
	/// longer found in the model.
	/// </summary>
	public int guestUID;
	int timer;
	HashSet<VisualObject> occupyHighlights = new HashSet<VisualObject>();
	HashSet<FloatText> floatTexts = new HashSet<FloatText>();

	internal void Update() {
	}

	private void DrawSectorVisitCounts() {
		ModelThread.Do((Action)(() => {
			ObjectData obj = ModelThread.model.GetObjectByUID(guestUID);
			if (obj == null) {
				this.guestUID = 0;
				RenderThread.Do((Action)(() => {
					this.ResetTexts();
				}));
				return;
			}
			// The dictionary is copied on the model thread, so the render callback works from a
			// snapshot.
			Dictionary<string, int> svc = obj.free.move.sectorVisitCounts.CloneDictionary();
			RenderThread.Do((Action)(() => {
				this.ResetTexts();
				foreach (string tag in svc.Keys) {
					int[] corners = Sector.GetTopLeftBottomRight(tag);
					// x averages corners[1] and corners[3], and z averages corners[0] and
					// corners[2], e.g. {2,4,6,10} gives x 7, z 4.
					Vector3 center = new Vector3((float)(corners[1] + corners[3]) / 2f, 0f, (float)(corners[0] + corners[2]) / 2f);
					this.PlotText(center, svc[tag].ToString());
				}
			}));
		}));
	}

	private void DebugFloorGrid() {
		ResetHighlights();
		ushort[,] bittyGrid = ModelThread.model.pathfinding.grid.GetBitArray();
		for (int m = 0; m < bittyGrid.GetLength(0); m++) {
			for (int n = 0; n < bittyGrid.GetLength(1); n++) {
				if (bittyGrid[m, n] == 0)
					PlotCoord(new Coord(m, n) + ModelThread.model.pathfinding.grid.minCoord, "occupiedHighlight");
			}
		}
	}

	private void PrintHeight() {
		Vector3 pos = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		// The mouse position is rounded to the nearest cell, with x as m and z as n, e.g. (3.6,
		// -1.2) becomes (4,-1).
		int m = Mathf.RoundToInt(pos.x);
		int n = Mathf.RoundToInt(pos.z);
		int h = ModelThread.model.pathfinding.grid.GetHeight(m, n);
		Debug.Log("height = " + h);
	}

	private void PrintCoord() {
		Vector3 pos = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		int m = Mathf.RoundToInt(pos.x);
		int n = Mathf.RoundToInt(pos.z);
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow("({0},{1})".Insert(m, n), this, false);
	}

	private void DebugReservedCoords() {
		ModelThread.Do(() => {
			if (ModelThread.model != null && ModelThread.model.pathfinding != null &&
				ModelThread.model.pathfinding.reservedTargetCoords != null) {

				// Snapshot of the reserved coords taken on the model thread; each highlight is
				// tagged with the reserving object's name.
				Dictionary<Coord, ObjectData> coords = new Dictionary<Coord, ObjectData>
					(ModelThread.model.pathfinding.reservedTargetCoords);

				RenderThread.Do(() => {
					ResetHighlights();
					foreach (Coord c in coords.Keys) {
						PlotCoord(c, "reservedHighlight", coords[c].name);
					}
				});
			}
		});
	}

	internal void PrintPathfind(MoveData.Pathfind pathfind) {
		// The path is copied on the calling thread before the render callback runs.
		Queue<Coord> path = new Queue<Coord>(pathfind.path);
		RenderThread.Do(() => {
			ResetHighlights();
			foreach (Coord c in path) {
				PlotCoord(c, "reservedHighlight");
			}
		});
	}

	private void DebugSectorMapRays() {
		SectorMap map = ModelThread.model.pathfinding.sectorMap;

		ResetHighlights();
		for (int m = map.minM; m < map.maxM; m++) {
			for (int n = map.minN; n < map.maxN; n++) {
				// West gateways are drawn rotated 90 degrees and north gateways at 0; the upper
				// bounds are exclusive.
				if (map.grid.ContainsFlag(m, n, MappingGrid.SECTOR_WEST_GATEWAY))
					PlotEdge(new Coord(m, n), "edgeSector", 90);
				if (map.grid.ContainsFlag(m, n, MappingGrid.SECTOR_NORTH_GATEWAY))
					PlotEdge(new Coord(m, n), "edgeSector", 0);
			}
		}
	}

	private void DebugSectorMap() {
		SectorMap map = ModelThread.model.pathfinding.sectorMap;
		ResetHighlights();
		Vector3 pos = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		int m = Mathf.RoundToInt(pos.x);
		int n = Mathf.RoundToInt(pos.z);
		Sector s = map.GetSectorForCoord(new Coord(m,n));
		if(s!=null) {
			// Sector bounds are inclusive on both ends.
			for (int i = s.left; i <= s.right; i++) {
				for (int j = s.top; j <= s.bottom; j++) {
					PlotCoord(i, j, "occupiedHighlight");
				}
			}
			foreach (Sector adj in s.adjacents.Keys) {
				Debug.Log("s.adjacents[adj] = " + s.adjacents[adj]);
				for (int i = 0; i < s.adjacents[adj]; i++) {
					for (int x = adj.left; x <= adj.right; x++) {
						for (int y = adj.top; y <= adj.bottom; y++) {
							PlotCoord(x, y, "rangeSquare");
						}
					}
				}
			}
			Debug.Log("Sector "+s+" has "+s.adjacents.Count+" adjacent sectors.");
		}
	}

	private void DebugEdgeMap() {
		ModelThread.Do(() => {
			// The grid is cloned on the model thread, so drawing does not read the live grid.
			Grid grid = ModelThread.model.pathfinding.grid.Clone();
			RenderThread.Do(() => {
				ResetHighlights();
				for (int m = grid.minCoord.m; m < grid.minCoord.m + grid.GetMLength(); m++) {
					for (int n = grid.minCoord.n; n < grid.minCoord.n + grid.GetNLength(); n++) {
						// A cell without the EMPTY flag gets one marker and skips the edge checks.
						if (!grid.ContainsFlag(m, n, Grid.EMPTY)) {
							PlotEdge(new Coord(m, n), "emptyHighlight", 90);
							continue;
						}

						// For the west edge the first match wins, in this order: blocked,
						// staff-blocked, sector gateway, then a height step to m+1 that is not
						// walkable.
						if (grid.ContainsFlag(m, n, Grid.WEST_BLOCK))
							PlotEdge(new Coord(m, n), "edgeBlocked", 90);
						else if (grid.ContainsFlag(m, n, Grid.WEST_STAFF_BLOCKED))
							PlotEdge(new Coord(m, n), "edgeStaff", 90);
						else if (grid.ContainsFlag(m, n, MappingGrid.SECTOR_WEST_GATEWAY))
							PlotEdge(new Coord(m, n), "edgeSector", 90);
						else if (!grid.HeightBetweenWalkable(m, n, m + 1, n))
							PlotEdge(new Coord(m, n), "edgeBlocked", 90);

						// The north edge is checked in the same order, with the height step going
						// to n+1.
						if (grid.ContainsFlag(m, n, Grid.NORTH_BLOCK))
							PlotEdge(new Coord(m, n), "edgeBlocked", 0);
						else if (grid.ContainsFlag(m, n, Grid.NORTH_STAFF_BLOCKED))
							PlotEdge(new Coord(m, n), "edgeStaff", 0);
						else if (grid.ContainsFlag(m, n, MappingGrid.SECTOR_NORTH_GATEWAY))
							PlotEdge(new Coord(m, n), "edgeSector", 0);
						else if (!grid.HeightBetweenWalkable(m, n, m, n + 1))
							PlotEdge(new Coord(m, n), "edgeBlocked", 0);
					}
				}
			});
		});
	}

	public void PlotCoord(Coord c, string prefab, string tag = null) {
		VisualObject v = GetPrefab(prefab);
		v.transform.position = new Vector3(c.m, 0, c.n);
		// The tag is stored only when one is given, so an earlier debugString is not overwritten
		// with null.
		if (tag != null) {
			v.debugString = tag;
		}
	}

	public void PlotCoord(int m, int n, string prefab) {
		VisualObject v = GetPrefab(prefab);
		v.transform.position = new Vector3(m, 0, n);
	}

	private void PlotEdge(Coord c, string prefab, int angle) {
		Component highlightBlock = (Component)GetPrefab(prefab);
		highlightBlock.transform.position = new Vector3(c.m, 0, c.n);
		// The rotation is about the y axis only.
		highlightBlock.transform.eulerAngles = new Vector3(0, angle, 0);
	}

	private void PlotText(Coord center, string v) {
		PlotText(center.ToVector(), v);
	}

	private void PlotText(Vector3 center, string v) {
		//fudge factor
		FloatText ft = SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.CreateFloatText();
		ft.Text(v);
		ft.Color(Color.black);
		// The text is lifted 0.3 above the point and turned to the camera's Euler angles so it
		// faces the view.
		ft.transform.position = center + new Vector3(0, .3f, 0);
		ft.transform.SetParent(SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.transform);
		ft.transform.eulerAngles = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
		floatTexts.Add(ft);
	}

	public void PlotPoint(Vector3 pos) {
		GetPrefab("point").transform.position = pos;
	}

	private VisualObject GetPrefab(string prefab) {
		// Every instance is recorded here, which is how ResetHighlights finds the plotted objects
		// and recycles them.
		VisualObject highlight = SingletonPrefab<Backbone>.instance.gameScene.GetInstance(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[prefab]);
		occupyHighlights.Add(highlight);
		return highlight;
	}

	public void ResetHighlights() {
		foreach (VisualObject vo in occupyHighlights) {
			vo.Recycle();
		}
		occupyHighlights.Clear();
		// Clearing highlights also clears the float texts.
		ResetTexts();
	}

	private void ResetTexts() {
		foreach (FloatText ft in floatTexts) {
			// Texts are handed back to the float text manager's pool rather than recycled the way
			// highlights are.
			SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.textPool.ReturnToPool(ft);
		}
		floatTexts.Clear();
	}
}
