// Stand-in for UnityEngine.Mesh: geometry for the renderer, which draws nothing here. It holds
// what is set on it: vertices, normals, uvs and triangles per sub-mesh, or the raw vertex streams
// laid out by SetVertexBufferParams and filled by SetVertexBufferData; also the index format and
// bounds.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
    public sealed class Mesh : Object {
        Vector3[] _vertices = new Vector3[0];
        int bufferVertexCount;
        readonly List<int[]> indicesBySubMesh = new List<int[]> { new int[0] };
        readonly Dictionary<int, Array> vertexStreams = new Dictionary<int, Array>();

        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        /// <summary>
        /// Unity copies mesh arrays in and out, but these normals and uv properties hand back the
        /// very array that was set.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        VertexAttributeDescriptor[] vertexAttributes = new VertexAttributeDescriptor[0];

        public Vector3[] vertices {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        }

        public int subMeshCount {
            get { return indicesBySubMesh.Count; }
            set {
                value = Math.Max(value, 1);
                while (indicesBySubMesh.Count < value) { indicesBySubMesh.Add(new int[0]); }
                while (indicesBySubMesh.Count > value) { indicesBySubMesh.RemoveAt(indicesBySubMesh.Count - 1); }
            }
        }

        /// <summary>
        /// calculateBounds is ignored here: Unity recomputes bounds from the vertices when it is
        /// true, but this stub leaves bounds as last set.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true) {
            if (submesh < 0 || submesh >= subMeshCount) { throw new ArgumentException("Mesh.SetTriangles: sub-mesh index out of range"); }
            indicesBySubMesh[submesh] = (int[])triangles.Clone();
        }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) {
            SetTriangles(triangles.ToArray(), submesh, calculateBounds);
        }

        // Raw vertex streams, as a custom vertex layout fills them.
        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes) {
            // Unity also resizes the mesh's vertex data to vertexCount; this stub only sizes the
            // streams that SetVertexBufferData fills later and leaves vertices unchanged.
            bufferVertexCount = vertexCount;
            vertexAttributes = (VertexAttributeDescriptor[])attributes.Clone();
            vertexStreams.Clear();
        }
        public void SetVertexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, int stream = 0) where T : struct {
            if (!vertexStreams.TryGetValue(stream, out var buffer) || !(buffer is T[])) { vertexStreams[stream] = buffer = new T[bufferVertexCount]; }
            if (meshBufferStart + count > buffer.Length) { throw new ArgumentException("Mesh.SetVertexBufferData: more vertices than SetVertexBufferParams allowed"); }
            Array.Copy(data, dataStart, buffer, meshBufferStart, count);
        }
    }
}

namespace UnityEngine.Rendering {
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public enum VertexAttribute {
        Position = 0, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5, TexCoord6, TexCoord7, BlendWeight, BlendIndices
    }

    public enum VertexAttributeFormat { Float32 = 0, Float16, UNorm8, SNorm8, UNorm16, SNorm16, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32 }

    public struct VertexAttributeDescriptor {
        public VertexAttribute attribute { get; set; }
        public VertexAttributeFormat format { get; set; }
        public int dimension { get; set; }
        public int stream { get; set; }

        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0) {
            this.attribute = attribute;
            this.format = format;
            this.dimension = dimension;
            this.stream = stream;
        }
    }
}
