using UnityEngine.UI;

// An invisible graphic: a raycast target (e.g. for tooltips) that draws nothing.
public class NonDrawingGraphic : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // An empty mesh draws nothing, while the Graphic still takes raycasts.
        vh.Clear();
    }
}
