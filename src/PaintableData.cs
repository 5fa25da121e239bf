/*
 * Stores a theme on each placed object and swaps the materials of its named meshes to match. Its
 * mesh-name sets come from the object's PaintableSpec, which is cached in RegisterCallbacks.
 * Create and EditVisualObject fall back to the model's default theme, while Paint stores a chosen
 * theme and queues the swap on the render thread.
 */
using UnityEngine;

public class PaintableData : ObjectDataChild
{
    public string theme;
    /// <summary>
    /// Supplies the paintable and paintableFloor name sets and the Satisfies predicates used below.
    /// </summary>
    PaintableSpec spec;
    public override void RegisterCallbacks() {
        o.RegisterDo( this, Events.Create, Create );
        o.RegisterDo<VisualObject>( this, Events.EditVisualObject, EditVisualObject );
        spec = o.GetSpec().paintable;
    }

    void Create() {
        if (theme == null)
            theme = o.model.defaultTheme;
    }

    void EditVisualObject(VisualObject vo) {

        // Fills in a theme for objects that never got one in Create, so a rebuilt visual still
        // matches the model default.
        if (theme == null)
            theme = o.model.defaultTheme;

        // If the model default is also null, no materials are touched.
        if (theme != null) {
            string mat = "tank_" + theme;
            string matFloor = "floor_" + theme;
            if (spec.paintable != null)
                vo.SetDynamicPropertiesIfGeometryNameSatisfies( spec.Satisfies, 0, theme == "theme_1" ? null : mat );

            if (spec.paintableFloor != null)
                vo.SetDynamicPropertiesIfGeometryNameSatisfies( spec.SatisfiesFloor, 0, theme == "theme_1" ? null : matFloor );
        }
    }

    /// <summary>
    /// The theme is stored at once, but the material swap is deferred with RenderThread.Do; with no
    /// visual object only the stored theme changes, and EditVisualObject applies it the next time
    /// the visual is edited.
    /// </summary>
    internal void Paint( string theme ) {
        this.theme = theme;
        string texture = "tank_" + theme;
        string textureFloor = "floor_" + theme;

        VisualObject vo = o.GetVisualObject();
        if (vo != null)
            RenderThread.Do( () => {
                if (spec.paintable != null)
                    vo.SetDynamicPropertiesIfGeometryNameSatisfies( spec.Satisfies, 0, theme == "theme_1" ? null : texture );

                if (spec.paintableFloor != null)
                    vo.SetDynamicPropertiesIfGeometryNameSatisfies( spec.SatisfiesFloor, 0, theme == "theme_1" ? null : textureFloor );

            } );
    }

    /// <summary>
    /// Plain string equality, so an object with a null theme counts as painted when currentTheme is
    /// also null.
    /// </summary>
    internal bool IsPainted( string currentTheme ) {
        return theme == currentTheme;
    }
}
