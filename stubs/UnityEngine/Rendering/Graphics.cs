// Stand-in for UnityEngine.Graphics (Unity engine): draw calls; nothing is drawn here.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Both calls do nothing here; Unity queues them for rendering.
    /// </summary>
    public static class Graphics
    {
        public static void DrawProcedural(Material material, Bounds bounds, MeshTopology topology, GraphicsBuffer indexBuffer, int indexCount,
            int instanceCount = 1, Camera camera = null, MaterialPropertyBlock properties = null,
            ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }
    }
}
