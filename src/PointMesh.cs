using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The points of one type (ecology, science, prestige...) floating up where they were earned:
/// every point is a square facing the camera, rising at a fixed speed until its time is up, all
/// of them in one mesh with the type's material. Earning one plays the type's sound.
/// </summary>
public class PointMesh : CustomVertexBufferMesh
{
    private static readonly Vector2[] CornerUVs = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
    private static readonly Vector4 NoRotation = new Vector4(0, 0, 0, 1);

    private class Point
    {
        public Vector3 start;
        public float age;
    }

    private List<Point> points = new List<Point>();
    private float speed;
    private float duration;
    private string soundId;
    private float startHeight;
    private float size;
    private bool visible = true;
    private bool playedSoundThisFrame;
    private int drawnPoints;
    private AudioSource audioSource;

    /// <summary>
    /// speed is in units per second; a point starts startHeight above where it was earned, is size
    /// units across and lasts duration seconds.
    /// </summary>
    public void Setup(string materialName, float speed, float duration, string soundId, float startHeight, float size)
    {
        this.speed = speed;
        this.duration = duration;
        this.soundId = soundId;
        this.startHeight = startHeight;
        this.size = size;
        Material material = null;
        ResourceManager resources = Backbone.instance == null ? null : Backbone.instance.resourceManager;
        if (resources == null || resources.materialByName == null || !resources.materialByName.TryGetValue(materialName, out material))
        {
            Debug.LogWarning("Missing material " + materialName + " for the floating points.");
        }
        SetMaterials(new Material[] { material });
    }

    public void AddPoint(Vector3 where)
    {
        points.Add(new Point { start = where + new Vector3(0f, startHeight, 0f) });
        PlaySound(where);
        Redraw();
    }

    /// <summary>
    /// Hidden points keep rising, unseen, so they are where they should be when shown again.
    /// </summary>
    public void SetVisible(bool visible)
    {
        this.visible = visible;
        Redraw();
    }

    public void Clear()
    {
        points.Clear();
        Redraw();
    }

    void Update()
    {
        playedSoundThisFrame = false;
        if (points.Count == 0 && drawnPoints == 0)
        {
            return;
        }
        float deltaTime = Time.deltaTime;
        for (int i = points.Count - 1; i >= 0; i--)
        {
            points[i].age += deltaTime;
            if (points[i].age >= duration)
            {
                points.RemoveAt(i);
            }
        }
        Redraw();
    }

    /// <summary>
    /// One sound a frame at most, however many points are earned together, and only for points
    /// in view.
    /// </summary>
    private void PlaySound(Vector3 where)
    {
        Backbone backbone = Backbone.instance;
        if (soundId == null || playedSoundThisFrame || backbone == null || backbone.soundManager == null)
        {
            return;
        }
        if (!backbone.worldCamera.IsInView(where))
        {
            return;
        }
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        playedSoundThisFrame = true;
        SoundData data = SoundData.Create(soundId).Type("atmosphereVolume");
        data.worldPos = where;
        backbone.soundManager.PlaySoundAtSource(data, audioSource);
    }

    /// <summary>
    /// Writes a camera-facing square for each point in world space: four vertices and two
    /// triangles each, shrinking over the last quarter of the point's time.
    /// </summary>
    private void Redraw()
    {
        int count = visible ? points.Count : 0;
        Quaternion facing = Quaternion.identity;
        Backbone backbone = Backbone.instance;
        if (count > 0 && backbone != null && backbone.worldCamera != null && backbone.worldCamera.cameraInstance != null)
        {
            facing = backbone.worldCamera.cameraInstance.transform.rotation;
        }
        Vector3 right = facing * Vector3.right;
        Vector3 up = facing * Vector3.up;

        lock (vBufLock)
        {
            DirectAccessList<CustomVertexData1> buffer1 = GetVertexBuffer1(count * 4);
            DirectAccessList<CustomVertexData2> buffer2 = GetVertexBuffer2(count * 4);
            DirectAccessList<CustomVertexData3> buffer3 = GetVertexBuffer3(count * 4);
            DirectAccessList<CustomVertexData4> buffer4 = GetVertexBuffer4(count * 4);
            buffer1.ClearAndEnsureAtLeast(count * 4);
            buffer2.ClearAndEnsureAtLeast(count * 4);
            buffer3.ClearAndEnsureAtLeast(count * 4);
            buffer4.ClearAndEnsureAtLeast(count * 4);
            buffer1.ManuallySetCount(count * 4);
            buffer2.ManuallySetCount(count * 4);
            buffer3.ManuallySetCount(count * 4);
            buffer4.ManuallySetCount(count * 4);
            CustomVertexData1[] positions = buffer1.GetUnderlyingArray();
            CustomVertexData2[] uvs = buffer2.GetUnderlyingArray();
            CustomVertexData3[] transforms = buffer3.GetUnderlyingArray();
            CustomVertexData4[] blends = buffer4.GetUnderlyingArray();

            for (int p = 0; p < count; p++)
            {
                Point point = points[p];
                Vector3 centre = point.start + new Vector3(0f, speed * point.age, 0f);
                float fade = duration <= 0f ? 1f : Mathf.Clamp01((duration - point.age) / (duration * 0.25f));
                float half = size * 0.5f * fade;
                Vector3[] corners = {
                    centre - right * half - up * half,
                    centre + right * half - up * half,
                    centre + right * half + up * half,
                    centre - right * half + up * half
                };
                for (int c = 0; c < 4; c++)
                {
                    int v = p * 4 + c;
                    positions[v].position = corners[c];
                    uvs[v].normal = -(facing * Vector3.forward);
                    uvs[v].texcoord0 = CornerUVs[c];
                    uvs[v].texcoord3 = Vector3.one;
                    transforms[v].texcoord1 = Vector3.zero;
                    transforms[v].texcoord2 = NoRotation;
                    transforms[v].texcoord5 = 0f;
                    blends[v].texcoord4 = corners[c];
                }
            }
        }

        List<int> triangles = GetTriangleBuffer(count * 6, 0);
        triangles.Clear();
        for (int p = 0; p < count; p++)
        {
            int v = p * 4;
            triangles.Add(v);
            triangles.Add(v + 2);
            triangles.Add(v + 1);
            triangles.Add(v);
            triangles.Add(v + 3);
            triangles.Add(v + 2);
        }
        drawnPoints = count;
        SetUpdateMeshAtFrameEnd();
    }
}
