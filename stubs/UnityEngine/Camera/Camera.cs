// Stand-in for UnityEngine.Camera (Unity engine): draws nothing, but projects for real from its transform, field of view and the screen size.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float? _aspect;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool clearStencilAfterLightingPass;
        public DepthTextureMode depthTextureMode;
        public RenderTexture targetTexture;

        // The active camera tagged or named "MainCamera" (or named "Main Camera"), else the first active camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (!camera.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (camera.tag == "MainCamera" || camera.name == "MainCamera" || camera.name == "Main Camera")
                    {
                        return camera;
                    }
                    if (first == null)
                    {
                        first = camera;
                    }
                }
                return first;
            }
        }

        public int pixelWidth => Screen.width;

        public int pixelHeight => Screen.height;

        public float aspect
        {
            get => _aspect ?? (float)pixelWidth / pixelHeight;
            set => _aspect = value;
        }

        // Camera space looks down -z (the OpenGL convention): the transform's inverse with z flipped.
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;

        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cameraPoint = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(cameraPoint.x, cameraPoint.y, cameraPoint.z, 1f);
            float x = (clip.x / clip.w + 1f) * 0.5f * pixelWidth;
            float y = (clip.y / clip.w + 1f) * 0.5f * pixelHeight;
            return new Vector3(x, y, -cameraPoint.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        // The ray starts on the near plane and runs through the viewport point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Matrix4x4 cameraToWorld = worldToCameraMatrix.inverse;
            Vector3 nearPoint = ViewportToCameraPoint(position, nearClipPlane);
            Vector3 origin = cameraToWorld.MultiplyPoint3x4(nearPoint);
            Vector3 eye = cameraToWorld.MultiplyPoint3x4(Vector3.zero);
            return new Ray(origin, (origin - eye).normalized);
        }

        // position.z is the distance in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return worldToCameraMatrix.inverse.MultiplyPoint3x4(ViewportToCameraPoint(position, position.z));
        }

        private Vector3 ViewportToCameraPoint(Vector3 viewport, float depth)
        {
            Matrix4x4 projection = projectionMatrix;
            float ndcX = viewport.x * 2f - 1f;
            float ndcY = viewport.y * 2f - 1f;
            return new Vector3(ndcX / projection.m00 * depth, ndcY / projection.m11 * depth, -depth);
        }
    }
}
