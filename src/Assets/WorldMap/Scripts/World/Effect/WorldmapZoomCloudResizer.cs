/*
 * Keeps this effect just in front of its parent camera's near plane and rescales it every frame so
 * it fills the camera view.
 */
using UnityEngine;

public class WorldmapZoomCloudResizer : MonoBehaviour
{
    private Camera _camera;

    void Start()
    {
        // The parent must carry a Camera; otherwise an error is logged and Update has no camera to
        // read.
        _camera = transform.parent.GetComponent<Camera>();

        if(_camera == null)
        {
            Debug.LogError(gameObject.name + ": Effect must be a child of a camera!");
        }
    }

     void Update()
    {
        transform.localPosition = new Vector3(0, 0, _camera.nearClipPlane + 0.1f);

        Vector3 midpoint = _camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, _camera.nearClipPlane + 0.1f)); // view center
        Vector3 top      = _camera.ViewportToWorldPoint(new Vector3(0.5f, 1, _camera.nearClipPlane + 0.1f)); // view half-top
        // Twice the centre-to-top distance is the full view height at that depth, and the width
        // follows from the aspect. For example, a distance of 0.5 gives a height of 1, and at
        // aspect 1.6 a width of 1.6.
        float halfCamHeight = 2 * Vector3.Distance(midpoint, top);

        transform.localScale = new Vector3(halfCamHeight * _camera.aspect, halfCamHeight, 1);

    }
}
