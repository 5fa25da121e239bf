/*
 * Acts as a one-shot placement item: it removes itself as soon as it enters the game world, and on
 * removal it gives its host tank the sand texture named in its spec. The alreadyRemoved flag stops
 * a later add from triggering the self-removal again.
 */
using UnityEngine;

public class PlaceSandData : ObjectDataChild
{
    PlaceSandSpec spec;
    /// <summary>
    /// Set after the first removal; without it, every add to the world would remove the object
    /// again.
    /// </summary>
    bool alreadyRemoved;
    public override void RegisterCallbacks() {
        o.RegisterDo( this, Events.AddedToGameWorld, AddedToGameWorld );
        o.RegisterDo( this, Events.RemovedFromGameWorld, RemovedFromGameWorld );
        spec = o.GetSpec().placeSand;
    }

    void AddedToGameWorld() {
        if (!alreadyRemoved)
            o.model.RemoveObject( o );
    }

    void RemovedFromGameWorld() {
        // The texture is applied before the flag is set, while the object still reads its host
        // through o.hosting.
        SetSandTexture();
        alreadyRemoved = true;
    }

    void SetSandTexture() {
        // Only a tank host gets the texture; a missing host or a host that is not a tank only logs
        // a warning.
        if (o.hosting.hostObject != null) {
            if (o.hosting.hostObject.tank != null) {
                o.hosting.hostObject.tank.SetSandTexture( spec.setSandTexture );
                Debug.Log( "Set sand texture to: " + spec.setSandTexture );
            } else
                Debug.LogWarning( "Host is not a tank!" );
        } else
            Debug.LogWarning( "No host!" );
    }
}
