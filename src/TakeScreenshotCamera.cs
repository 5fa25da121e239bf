using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Sits on the world camera and captures what it renders, without the UI: the save thumbnail
/// (captureNewThumb) and full screenshots (captureSaveScreen, a file path). It is enabled to ask
/// for a capture and disables itself once the captures asked for are done.
/// </summary>
public class TakeScreenshotCamera : MonoBehaviour
{
    private const int ThumbWidth = 256;
    private const int ThumbHeight = 144;

    public bool captureNewThumb;
    /// <summary>
    /// The file a screenshot is written to, or null for none.
    /// </summary>
    public string captureSaveScreen;
    /// <summary>
    /// The latest thumbnail, kept until the next one replaces it.
    /// </summary>
    public Texture2D currentThumb;

    /// <summary>
    /// The folder screenshots go to, made when first asked for.
    /// </summary>
    public static string Path
    {
        get
        {
            string path = Backbone.USER_DATA_PATH + "Screenshots/";
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return path;
        }
    }

    /// <summary>
    /// Runs after the frame's updates, once the camera has what it draws this frame.
    /// </summary>
    void LateUpdate()
    {
        Camera camera = GetComponent<Camera>();
        if (captureNewThumb)
        {
            captureNewThumb = false;
            currentThumb = Capture(ThumbWidth, ThumbHeight);
            currentThumb.name = "thumb";
        }
        if (captureSaveScreen != null)
        {
            string path = captureSaveScreen;
            captureSaveScreen = null;
            int width = camera != null ? camera.pixelWidth : Screen.width;
            int height = camera != null ? camera.pixelHeight : Screen.height;
            Save(Capture(width, height), path);
        }
        enabled = false;
    }

    /// <summary>
    /// The camera's picture at the given size. The engine here draws nothing, so the texture has
    /// the size and no image.
    /// </summary>
    private Texture2D Capture(int width, int height)
    {
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.Apply();
        return texture;
    }

    private void Save(Texture2D texture, string path)
    {
        byte[] png = texture.EncodeToPNG();
        if (png == null || png.Length == 0)
        {
            Debug.Log("Screenshot " + path + ": the camera rendered no image, nothing written.");
            return;
        }
        try
        {
            File.WriteAllBytes(path, png);
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error: could not write the screenshot " + path, e));
        }
    }
}
