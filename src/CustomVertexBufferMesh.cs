using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// A mesh kept in four vertex streams and one index list per submesh. Subclasses write the
/// buffers directly (the vertex buffers from worker threads too, under vBufLock) and flag what
/// changed; the changed streams, or the whole mesh, are handed to the engine's Mesh once, in
/// LateUpdate.
/// </summary>
public class CustomVertexBufferMesh : MonoBehaviour
{
    /// <summary>
    /// Stream 0: the local position. Exactly one Vector3, so arrays of Vector3 can be copied
    /// straight into it.
    /// </summary>
    public struct CustomVertexData1
    {
        public Vector3 position;
    }

    /// <summary>
    /// Stream 1: normal, uv and the object's scale.
    /// </summary>
    public struct CustomVertexData2
    {
        public Vector3 normal;
        public Vector2 texcoord0;
        public Vector3 texcoord3;
    }

    /// <summary>
    /// Stream 2, 32 bytes: the object's offset, its rotation as a quaternion and the blend weight.
    /// </summary>
    public struct CustomVertexData3
    {
        public Vector3 texcoord1;
        public Vector4 texcoord2;
        public float texcoord5;
    }

    /// <summary>
    /// Stream 3: the position in the pose being blended towards. Exactly one Vector3, like stream 0.
    /// </summary>
    public struct CustomVertexData4
    {
        public Vector3 texcoord4;
    }

    /// <summary>
    /// The layout the shader reads: attributes in the engine's attribute order, each in its stream.
    /// </summary>
    private static readonly VertexAttributeDescriptor[] Layout = new VertexAttributeDescriptor[]
    {
        new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0),
        new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 1),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 2, 1),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord1, VertexAttributeFormat.Float32, 3, 2),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord2, VertexAttributeFormat.Float32, 4, 2),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord3, VertexAttributeFormat.Float32, 3, 1),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord4, VertexAttributeFormat.Float32, 3, 3),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord5, VertexAttributeFormat.Float32, 1, 2),
    };

    /// <summary>
    /// Positions are moved by the shader, so the engine must never cull the mesh by the bounds of
    /// its local positions.
    /// </summary>
    private static readonly Bounds EverywhereBounds = new Bounds(Vector3.zero, Vector3.one * 100000f);
    private static readonly List<int> EmptyTriangles = new List<int>();

    /// <summary>
    /// Guards the four vertex buffers and the stream flags: worker threads write vertices while
    /// the main thread adds space and uploads.
    /// </summary>
    public readonly object vBufLock = new object();

    private DirectAccessList<CustomVertexData1> vertexBuffer1;
    private DirectAccessList<CustomVertexData2> vertexBuffer2;
    private DirectAccessList<CustomVertexData3> vertexBuffer3;
    private DirectAccessList<CustomVertexData4> vertexBuffer4;
    private List<List<int>> triangleBuffers = new List<List<int>>();

    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private bool use32BitIndices;

    private bool updateMesh;
    private bool updateVerts1, updateVerts2, updateVerts3, updateVerts4;
    /// <summary>
    /// The vertex count the mesh was last laid out with; a stream can only be updated on its own
    /// while the count is unchanged.
    /// </summary>
    private int uploadedVertexCount = -1;

    /// <summary>
    /// The buffers are made on first use, with room for capacity vertices; later calls ignore
    /// capacity.
    /// </summary>
    public DirectAccessList<CustomVertexData1> GetVertexBuffer1(int capacity)
    {
        if (vertexBuffer1 == null)
        {
            vertexBuffer1 = new DirectAccessList<CustomVertexData1>(capacity);
        }
        return vertexBuffer1;
    }

    public DirectAccessList<CustomVertexData2> GetVertexBuffer2(int capacity)
    {
        if (vertexBuffer2 == null)
        {
            vertexBuffer2 = new DirectAccessList<CustomVertexData2>(capacity);
        }
        return vertexBuffer2;
    }

    public DirectAccessList<CustomVertexData3> GetVertexBuffer3(int capacity)
    {
        if (vertexBuffer3 == null)
        {
            vertexBuffer3 = new DirectAccessList<CustomVertexData3>(capacity);
        }
        return vertexBuffer3;
    }

    public DirectAccessList<CustomVertexData4> GetVertexBuffer4(int capacity)
    {
        if (vertexBuffer4 == null)
        {
            vertexBuffer4 = new DirectAccessList<CustomVertexData4>(capacity);
        }
        return vertexBuffer4;
    }

    /// <summary>
    /// The index list of one submesh, made (with any submeshes before it) on first use. The
    /// indices point into the shared vertex buffers.
    /// </summary>
    public List<int> GetTriangleBuffer(int capacity, int submesh)
    {
        while (triangleBuffers.Count <= submesh)
        {
            triangleBuffers.Add(new List<int>(triangleBuffers.Count == submesh ? capacity : 0));
        }
        return triangleBuffers[submesh];
    }

    public MeshRenderer GetMeshRenderer()
    {
        if (meshRenderer == null)
        {
            meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
        }
        return meshRenderer;
    }

    /// <summary>
    /// The engine's mesh, made on first use and handed to this object's MeshFilter.
    /// </summary>
    public Mesh GetMesh()
    {
        if (mesh == null)
        {
            mesh = new Mesh { name = name + "_mesh" };
            mesh.bounds = EverywhereBounds;
            if (use32BitIndices)
            {
                mesh.indexFormat = IndexFormat.UInt32;
            }
            if (meshFilter == null)
            {
                meshFilter = GetComponent<MeshFilter>();
                if (meshFilter == null)
                {
                    meshFilter = gameObject.AddComponent<MeshFilter>();
                }
            }
            meshFilter.sharedMesh = mesh;
            GetMeshRenderer();
        }
        return mesh;
    }

    /// <summary>
    /// Lets the mesh index past 65535 vertices.
    /// </summary>
    public void Set32BitIndexBuffer()
    {
        use32BitIndices = true;
        GetMesh().indexFormat = IndexFormat.UInt32;
    }

    /// <summary>
    /// One material per submesh, in submesh order.
    /// </summary>
    public void SetMaterials(Material[] materials)
    {
        GetMeshRenderer().sharedMaterials = materials;
        SetUpdateMeshAtFrameEnd();
    }

    /// <summary>
    /// Everything (layout, all four streams and every submesh's indices) is uploaded at frame end.
    /// </summary>
    public void SetUpdateMeshAtFrameEnd()
    {
        updateMesh = true;
    }

    public void SetUpdateVerts1AtFrameEnd()
    {
        updateVerts1 = true;
    }

    public void SetUpdateVerts2AtFrameEnd()
    {
        updateVerts2 = true;
    }

    public void SetUpdateVerts3AtFrameEnd()
    {
        updateVerts3 = true;
    }

    public void SetUpdateVerts4AtFrameEnd()
    {
        updateVerts4 = true;
    }

    /// <summary>
    /// Empties every buffer but keeps their arrays for reuse.
    /// </summary>
    public void ClearBuffers()
    {
        lock (vBufLock)
        {
            if (vertexBuffer1 != null) vertexBuffer1.ClearAndEnsureAtLeast(0);
            if (vertexBuffer2 != null) vertexBuffer2.ClearAndEnsureAtLeast(0);
            if (vertexBuffer3 != null) vertexBuffer3.ClearAndEnsureAtLeast(0);
            if (vertexBuffer4 != null) vertexBuffer4.ClearAndEnsureAtLeast(0);
        }
        triangleBuffers.Clear();
        SetUpdateMeshAtFrameEnd();
    }

    /// <summary>
    /// Drops the buffers themselves, so their memory is freed and the next getter call makes them
    /// again at its requested size.
    /// </summary>
    public void WipeBuffers()
    {
        lock (vBufLock)
        {
            vertexBuffer1 = null;
            vertexBuffer2 = null;
            vertexBuffer3 = null;
            vertexBuffer4 = null;
        }
        triangleBuffers = new List<List<int>>();
        SetUpdateMeshAtFrameEnd();
    }

    private void LateUpdate()
    {
        UploadChanges();
    }

    /// <summary>
    /// Hands what was flagged during the frame to the mesh and clears the flags. A changed vertex
    /// count always means a full upload.
    /// </summary>
    private void UploadChanges()
    {
        if (!updateMesh && !updateVerts1 && !updateVerts2 && !updateVerts3 && !updateVerts4)
        {
            return;
        }
        Mesh m = GetMesh();
        lock (vBufLock)
        {
            int vertexCount = vertexBuffer1 == null ? 0 : vertexBuffer1.Count;
            if (vertexCount != uploadedVertexCount)
            {
                updateMesh = true;
            }
            if (updateMesh)
            {
                m.SetVertexBufferParams(vertexCount, Layout);
                uploadedVertexCount = vertexCount;
            }
            if (vertexCount > 0)
            {
                if (updateMesh || updateVerts1)
                {
                    m.SetVertexBufferData(vertexBuffer1.GetUnderlyingArray(), 0, 0, vertexCount, 0);
                }
                if (updateMesh || updateVerts2)
                {
                    m.SetVertexBufferData(GetVertexBuffer2(vertexCount).GetUnderlyingArray(), 0, 0, vertexCount, 1);
                }
                if (updateMesh || updateVerts3)
                {
                    m.SetVertexBufferData(GetVertexBuffer3(vertexCount).GetUnderlyingArray(), 0, 0, vertexCount, 2);
                }
                if (updateMesh || updateVerts4)
                {
                    m.SetVertexBufferData(GetVertexBuffer4(vertexCount).GetUnderlyingArray(), 0, 0, vertexCount, 3);
                }
            }
            updateVerts1 = updateVerts2 = updateVerts3 = updateVerts4 = false;
        }
        if (updateMesh)
        {
            // A mesh keeps at least one submesh, which is emptied when there are no buffers.
            int subMeshCount = Mathf.Max(1, triangleBuffers.Count);
            m.subMeshCount = subMeshCount;
            for (int i = 0; i < subMeshCount; i++)
            {
                m.SetTriangles(i < triangleBuffers.Count ? triangleBuffers[i] : EmptyTriangles, i, false);
            }
            updateMesh = false;
        }
    }
}
