// Stand-in for UnityEngine.LineRenderer (Unity engine): draws nothing; keeps its points and settings.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public bool useWorldSpace = true;
        public int numCapVertices;
        public int numCornerVertices;
        public bool generateLightingData;
        public float widthMultiplier = 1f;
        public LineAlignment alignment;
        public LineTextureMode textureMode;

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                Vector3[] points = new Vector3[value];
                System.Array.Copy(_positions, points, System.Math.Min(value, _positions.Length));
                _positions = points;
            }
        }

        // Sets the first positionCount points from the array.
        public void SetPositions(Vector3[] positions)
        {
            Vector3[] points = new Vector3[_positions.Length];
            System.Array.Copy(positions, points, System.Math.Min(positions.Length, points.Length));
            _positions = points;
        }
    }
}
