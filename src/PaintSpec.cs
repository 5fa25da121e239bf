/*
 * Recolours geometry on the spec's visual object by theme and offers a paintbrush sticker. Load
 * registers both handlers on the ObjectSpec, and CreateData gives each object an empty PaintData.
 * EditVisualObject builds the material names from theme and applies them only to geometry whose
 * names appear in paintable or paintableFloor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PaintSpec : AbstractObjectSpec
{
    public string theme;
    public HashSet<string> paintable;
    public HashSet<string> paintableFloor;


    public override void Load(ObjectSpec spec) {
        // Both handlers are registered with this spec as owner, so they run for the spec rather
        // than for each placed object.
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
    }

    public override void CreateData(ObjectData o) {
        if (o.paint == null)
            o.paint = new PaintData();
    }

    void EditVisualObject(VisualObject vo) {
        string mat = "tank_" + theme;
        string matFloor = "floor_" + theme;
        if (paintable != null)
            vo.SetDynamicPropertiesIfGeometryNameSatisfies( Satisfies, 0, theme == "theme_1" ? null : mat );

        if (paintableFloor != null)
            vo.SetDynamicPropertiesIfGeometryNameSatisfies( SatisfiesFloor, 0, theme == "theme_1" ? null : matFloor );
    }

    /// <summary>
    /// Only reached when paintable is non-null, because EditVisualObject checks that first;
    /// SatisfiesFloor depends on the same check for paintableFloor.
    /// </summary>
    public bool Satisfies( string name ) {
        return paintable.Contains(name);
    }

    public bool SatisfiesFloor( string name ) {
        return paintableFloor.Contains(name);
    }

    List<StickerData> GetStickers( Model m ) {
        List<StickerData> stickers = new List<StickerData>();
        stickers.Add( new StickerData( "paintbrush", null, SS.Get("rightClickToSetDefaultPaint") ) );
        return stickers;
    }
}
