/*
 * Per-object data for multisize objects; it registers no event callbacks.
 */
using UnityEngine;

public class MultisizeData : ObjectDataChild
{
    public override void RegisterCallbacks()
    {
    }
}
