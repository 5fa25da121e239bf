/*
 * Object data for a floor piece fixed at a map coordinate and angle. Loading or placing it marks
 * every world cell that its map lists under 'x' as floor for this object. After it joins the game
 * scene, it pushes its position and angle to the view.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloorData : ObjectDataChild
{
    public Coord coord;
    public int angle;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterGet<Coord>(this, Events.GetPositionCoord, GetPositionCoord);
        o.RegisterGet<Vector3>(this, Events.GetPosition, GetPosition);
        o.RegisterGet<int>(this, Events.GetAngle, GetAngle);
        o.RegisterDo<Coord, int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
    }

    public void PlaceAtCoordWithAngle(Coord coord, int angle)
    {
        this.coord = coord;
        this.angle = angle;
        SetFloor();
    }

    private void Init()
    {
    }

    private void Load()
    {
        SetFloor();
    }

    private void SetFloor()
    {
        foreach (Coord c in o.map.CycleWorldCoords('x')) o.model.SetCoordToFloor(c, o);
    }

    private void PostAssignToGameScene()
    {
        o.Do(Events.ViewPositionUpdated, coord.ToVector());
        o.Do(Events.ViewAngleUpdated, angle);
    }

    Coord GetPositionCoord()
    {
        return coord;
    }

    Vector3 GetPosition()
    {
        return coord.ToVector();
    }

    int GetAngle()
    {
        return angle;
    }

    void EditVisualObject(VisualObject vo)
    {
        if (o.GetSpec().fbx.selectMesh != null)
        {
            // Mesh variants alternate in a checkerboard: coord (3, 4) gives (3 + 4) mod 2 = 1,
            // which picks the second option of the first parameter. No texture numbers are passed,
            // so the fallback path's texture step is skipped.
            o.GetSpec().fbx.selectMesh.SelectMeshes(vo, new List<int>() { (coord.m + coord.n).Mod(2) }, new List<int>() { 0 }, null, o);
        }
    }
}
