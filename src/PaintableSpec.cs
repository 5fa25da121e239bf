/*
 * Spec side of painting: it holds the mesh-name sets that PaintableData reads and applies the
 * model's default theme when the spec's visual object is edited. Load rejects a spec where both
 * sets are null, so at least one list is always present later. CreateData gives each object its
 * own PaintableData.
 */
using System;

using System.Collections.Generic;
[Serializable]
public class PaintableSpec : AbstractObjectSpec
{
    ObjectSpec spec;
    public HashSet<string> paintable;
    public HashSet<string> paintableFloor;
    public override void Load(ObjectSpec spec) {
        spec.RegisterDo<VisualObject>( this, EventsSpec.EditVisualObject, EditVisualObject );
        // Fails loading early so that Satisfies and SatisfiesFloor are never left with no name set
        // at all.
        if (paintable == null && paintableFloor == null)
            throw new Exception( "Error: paintable and paintableFloor arrays not defined in PaintSpec. Enter meshes which should have texture swapped out for theme texture." );
    }

    public override void CreateData(ObjectData o) {
        if (o.paintable == null)
            o.paintable = new PaintableData();
    }

    void EditVisualObject( VisualObject vo ) {
        // Uses the global model's default theme, not a per-object theme; a null default skips
        // every swap.
        string theme = ModelThread.model.defaultTheme;
        
        
        if (theme != null) {
            string texture = "tank_" + theme;
            string textureFloor = "floor_" + theme;

            if (paintable != null)
                vo.SetDynamicPropertiesIfGeometryNameSatisfies( Satisfies, 0, theme == "theme_1" ? null : texture );

            if (paintableFloor != null)
                vo.SetDynamicPropertiesIfGeometryNameSatisfies( SatisfiesFloor, 0, theme == "theme_1" ? null : textureFloor );
        }
    }

    public bool Satisfies( string name ) {
        return paintable.Contains( name );
    }

    public bool SatisfiesFloor( string name ) {
        return paintableFloor.Contains( name );
    }
}
