/*
 * MonoBehaviour whose Update runs every frame and does nothing.
 */
using UnityEngine;

public class ModelRenderer : MonoBehaviour
{
    void Update()
    {

    }
}
