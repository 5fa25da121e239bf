using UnityEngine;

public class OutlineImageEffect : MonoBehaviour {
    public int outlineNumber = 0;

    private Camera AttachedCamera;
    public Shader DrawSimple;
    private Camera TempCam;
    public RenderTexture TempRT;

    public Material blitBlurMaterial;  // Target material
    public Material blitDirectMaterial;  // Target material

    private void Start() {
        AttachedCamera = GetComponent<Camera>();

        GameObject TempCamGO = new GameObject();
        TempCam = TempCamGO.AddComponent<Camera>();
        // Disabled so it renders only when asked to from OnRenderImage, never on its own each
        // frame.
        TempCam.enabled = false;

        TempCamGO.name = "OutlineCamera (Inactive)";
        TempCamGO.transform.SetParent(gameObject.transform);
    }

    // this is a method that runs when the PostProcessing component is attached to a camera, it basically sets up the temporary camera, applies a temporary render texture,
    // renders the scene with a shader and then renders that image out
    private void OnRenderImage(RenderTexture source, RenderTexture destination) {
        TempCam.CopyFrom(AttachedCamera);
        // Black background leaves everything outside the outlined objects empty, so the blur
        // material sees only their silhouettes.
        TempCam.clearFlags = CameraClearFlags.SolidColor;
        TempCam.backgroundColor = Color.black;
        // Only objects on layer "Outline" plus outlineNumber, e.g. "Outline2", are drawn into the
        // mask.
        TempCam.cullingMask = 1 << LayerMask.NameToLayer("Outline" + outlineNumber);

        if (TempRT == null) {
            Debug.Log("Creating render texture with size: " + source.width + "x" + source.height);
            TempRT = new RenderTexture(source.width, source.height, 0, RenderTextureFormat.ARGB32);
        } else if (TempRT.width != source.width || TempRT.height != source.height) {
            Debug.Log("Recreating render texture with size: " + source.width + "x" + source.height);
            TempRT.Release();
            TempRT = new RenderTexture(source.width, source.height, 0, RenderTextureFormat.ARGB32);
        }

        TempCam.targetTexture = TempRT;
        // An empty replacement tag draws every visible object with DrawSimple.
        TempCam.RenderWithShader(DrawSimple, string.Empty);

        // The blur material combines the mask with the untouched scene passed as _SceneTex to
        // produce the final frame.
        blitBlurMaterial.SetTexture("_SceneTex", source);
        Graphics.Blit(TempRT, destination, blitBlurMaterial);
    }

    private void OnDisable() {
        if (TempRT != null) {
            TempRT.Release();
        }
        // Cleared so the next OnRenderImage builds a fresh texture after the component is enabled
        // again.
        TempRT = null;
    }

}
