// VoronoiLib (outside library, only partly vendored): an edge between two sites' cells.
namespace VoronoiLib.Structures
{
    public class VEdge
    {
        public VPoint Start { get; }
        public VPoint End { get; }
        public FortuneSite Left { get; }
        public FortuneSite Right { get; }

        public VEdge(VPoint start, VPoint end, FortuneSite left, FortuneSite right)
        {
            Start = start;
            End = end;
            Left = left;
            Right = right;
        }
    }
}
