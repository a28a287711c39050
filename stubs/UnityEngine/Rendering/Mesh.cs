// Stand-in for UnityEngine.Mesh (Unity engine): a mesh that is built but not drawn; keeps its data.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private int[] _triangles = new int[0];
        private Color[] _colors = new Color[0];
        private Vector2[] _uvs = new Vector2[0];
        private Vector3[] _normals = new Vector3[0];

        public IndexFormat indexFormat { get; set; }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _triangles = new int[0];
            _colors = new Color[0];
            _uvs = new Vector2[0];
            _normals = new Vector3[0];
        }

        public void SetVertices(Vector3[] inVertices)
        {
            _vertices = (Vector3[])inVertices.Clone();
        }

        /// <summary>
        /// The submesh and calculateBounds arguments are ignored and one triangle list is kept,
        /// whereas Unity stores triangles per submesh.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            _triangles = (int[])triangles.Clone();
        }

        public void SetColors(Color[] inColors)
        {
            _colors = (Color[])inColors.Clone();
        }

        /// <summary>
        /// The channel is ignored, so each call replaces the single UV set, whereas Unity keeps one
        /// set per channel.
        /// </summary>
        public void SetUVs(int channel, Vector2[] uvs)
        {
            _uvs = (Vector2[])uvs.Clone();
        }

        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i];
                int b = _triangles[i + 1];
                int c = _triangles[i + 2];
                Vector3 normal = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                normals[a] += normal;
                normals[b] += normal;
                normals[c] += normal;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
            _normals = normals;
        }
    }
}
