/*
 * Keeps a platform's entry in the model height map and builds its stacked visual. The height is
 * nExtensions × 2 plus 1 for stairs or 2 otherwise, and it is rewritten on add, load and
 * SetExtensions, then set to 0 on removal. EditVisualObject raises the main mesh and adds one
 * extension mesh per level. The stair helpers compare the platform's angle with the direction of
 * an adjacent coord.
 */
using System;
using UnityEngine;

public class PlatformData : ObjectDataChild
{
    /// <summary>
    /// The number of stacked extension levels; it drives both the height-map value and the mesh
    /// offsets.
    /// </summary>
    public int nExtensions;
    PlatformSpec spec;
    public override void RegisterCallbacks() {
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject );
        o.RegisterDo( this, Events.AddedToGameWorld, AddedToGameWorld );
        o.RegisterDo( this, Events.RemovedFromGameWorld, RemovedFromGameWorld );
        o.RegisterDo( this, Events.Load, Load );
        spec = o.GetSpec().platform;
    }

    internal void SetExtensions( int nExtensions ) {
        this.nExtensions = nExtensions;
        // The height map is pushed at once; the visual meshes are rebuilt only when
        // EditVisualObject next runs.
        UpdateHeightMap();  
    }
    void AddedToGameWorld() {
        UpdateHeightMap();
    }

    void Load() {
        UpdateHeightMap();
    }

    void UpdateHeightMap() {
        o.model.SetHeight( o.Get<Coord>( Events.GetPositionCoord ), CalculateHeight() );
    }

    int CalculateHeight() {
        // Example: 2 extensions give 2 × 2 + 2 = 6 for a plain platform and 5 for stairs.
        return nExtensions * 2 + (IsStairs() ? 1 : 2);
    }

    void EditVisualObject(VisualObject vo) {
        // Canvas-rendered visuals get no height offset and no extension meshes.
        if (vo.usingCanvasRenderer)
            return;

        MeshController main = vo.GetMesh();

        // The top mesh sits above every extension, for example at 2 × PlatformExtensionHeight when
        // there are two extensions.
        main.transform.position = main.transform.position.WithY( nExtensions * PlatformTool.PlatformExtensionHeight );

        for (int i = 0; i < nExtensions; i++) {
            // A temporary visual object from the platform_extension spec is created only to obtain
            // its mesh.
            VisualObject newVO = VisualObject.CreateVOAt( Backbone.instance.store.allObjectSpecs["platform_extension"], null, 0 );
            MeshController newMC = newVO.GetMesh();
            newMC.gameObject.name = "Extension" + i;

            newMC.transform.SetParent( vo.transform );

            // Extension i sits at i × PlatformExtensionHeight, so two extensions sit at 0 and at
            // one height step, beneath the top mesh.
            newMC.transform.position = main.transform.position.WithY( i * PlatformTool.PlatformExtensionHeight );

            // The mesh was moved under vo first, so it is no longer a child of the temporary
            // object when that object is destroyed.
            UnityEngine.Object.Destroy( newVO.gameObject );

            vo.AddExtraMesh( newMC );
        }

        // The mesh controllers are refreshed only when extra meshes were added.
        if (nExtensions > 0)
            vo.RefreshMeshControllers();
    }

    public bool IsStairs() {
        return spec.isStairs;
    }

    public bool IsDownStairs( Coord start ) {
        if (!IsStairs())
            return false;

        int angle = o.Get<int>( Events.GetAngle );

        // True only when the platform faces 90° less than the direction to start; for example, an
        // angle to start of 180 matches a platform angle of 90.
        return Utility.Mod( start.AngleByAdjacent( o.Get<Coord>( Events.GetPositionCoord ) ) - 90, 360 ) == angle;
    }

    internal bool CanConnect( Coord start ) {
        // Non-stair platforms connect from any side.
        if (!IsStairs())
            return true;

        int angle = o.Get<int>( Events.GetAngle );
        int angleToStart = start.AngleByAdjacent( o.Get<Coord>( Events.GetPositionCoord ) );

        // A stair connects only from the two sides at right angles to its facing; for example, an
        // angle to start of 180 allows a platform angle of 270 or 90.
        return Utility.Mod( angleToStart + 90, 360) == angle || Utility.Mod( angleToStart - 90, 360 ) == angle;
    }

    void RemovedFromGameWorld() {
        o.model.SetHeight( o.Get<Coord>( Events.GetPositionCoord ), 0 );
    }
}
