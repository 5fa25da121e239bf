// Stand-in for UnityEngine.Mesh: holds vertices, triangles, uvs, colours, normals and bounds,
// and the raw vertex and index buffers and sub-mesh ranges set through the buffer calls;
// uploads nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine {
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        List<int[]> indicesBySubMesh = new List<int[]> { new int[0] };
        List<SubMeshDescriptor> subMeshes = new List<SubMeshDescriptor> { new SubMeshDescriptor() };
        int bufferVertexCount;
        readonly Dictionary<int, Array> vertexStreams = new Dictionary<int, Array>();
        Array indexBuffer;

        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public VertexAttributeDescriptor[] vertexAttributes { get; private set; } = new VertexAttributeDescriptor[0];

        public int vertexCount { get { return Math.Max(_vertices.Length, bufferVertexCount); } }

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = (Color[])(value ?? new Color[0]).Clone(); } }
        public int[] triangles {
            get { return indicesBySubMesh.SelectMany(i => i).ToArray(); }
            set { subMeshCount = 1; indicesBySubMesh[0] = (int[])(value ?? new int[0]).Clone(); }
        }

        public int subMeshCount {
            get { return indicesBySubMesh.Count; }
            set {
                value = Math.Max(value, 1);
                while (indicesBySubMesh.Count < value) { indicesBySubMesh.Add(new int[0]); subMeshes.Add(new SubMeshDescriptor()); }
                while (indicesBySubMesh.Count > value) { indicesBySubMesh.RemoveAt(indicesBySubMesh.Count - 1); subMeshes.RemoveAt(subMeshes.Count - 1); }
            }
        }

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout) {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _colors = new Color[0];
            indicesBySubMesh = new List<int[]> { new int[0] };
            subMeshes = new List<SubMeshDescriptor> { new SubMeshDescriptor() };
            bufferVertexCount = 0;
            vertexStreams.Clear();
            indexBuffer = null;
            if (!keepVertexLayout) { vertexAttributes = new VertexAttributeDescriptor[0]; }
        }

        public void MarkDynamic() { }

        public void SetVertices(List<Vector3> inVertices) { _vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { _normals = inNormals.ToArray(); }
        public void SetColors(List<Color> inColors) { _colors = inColors.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) { _uv = uvs.ToArray(); } }

        public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }
        public void SetTriangles(List<int> triangles, int submesh) { SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
            if (submesh < 0 || submesh >= subMeshCount) { throw new ArgumentException("Mesh.SetIndices: sub-mesh index out of range"); }
            indicesBySubMesh[submesh] = (int[])indices.Clone();
        }
        public int[] GetTriangles(int submesh) { return (int[])indicesBySubMesh[submesh].Clone(); }

        public void RecalculateBounds() {
            if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) { b.Encapsulate(v); }
            bounds = b;
        }

        // Raw buffers, as a custom vertex layout fills them.
        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes) {
            bufferVertexCount = vertexCount;
            vertexAttributes = (VertexAttributeDescriptor[])attributes.Clone();
            vertexStreams.Clear();
        }
        public void SetVertexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct {
            if (!vertexStreams.TryGetValue(stream, out var buffer) || !(buffer is T[])) { vertexStreams[stream] = buffer = new T[bufferVertexCount]; }
            if (meshBufferStart + count > buffer.Length) { throw new ArgumentException("Mesh.SetVertexBufferData: more vertices than SetVertexBufferParams allowed"); }
            Array.Copy(data, dataStart, buffer, meshBufferStart, count);
        }
        public void SetVertexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct {
            SetVertexBufferData(data.ToArray(), dataStart, meshBufferStart, count, stream, flags);
        }
        public void SetIndexBufferParams(int indexCount, IndexFormat format) {
            indexFormat = format;
            indexBuffer = format == IndexFormat.UInt16 ? (Array)new ushort[indexCount] : new int[indexCount];
        }
        public void SetIndexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct {
            if (indexBuffer == null || meshBufferStart + count > indexBuffer.Length) { throw new ArgumentException("Mesh.SetIndexBufferData: more indices than SetIndexBufferParams allowed"); }
            if (indexBuffer.GetType() == data.GetType()) { Array.Copy(data, dataStart, indexBuffer, meshBufferStart, count); }
            else { for (int i = 0; i < count; i++) { indexBuffer.SetValue(Convert.ChangeType(data.GetValue(dataStart + i), indexBuffer.GetType().GetElementType()), meshBufferStart + i); } }
        }
        public void SetIndexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct {
            SetIndexBufferData(data.ToArray(), dataStart, meshBufferStart, count, flags);
        }
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) {
            if (index < 0 || index >= subMeshCount) { throw new ArgumentException("Mesh.SetSubMesh: sub-mesh index out of range"); }
            subMeshes[index] = desc;
        }
        public SubMeshDescriptor GetSubMesh(int index) { return subMeshes[index]; }
    }
}
