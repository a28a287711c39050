/*
 * Makes the camera follow Target at the offset it had at startup while aiming at LookAtPoint.
 * While this camera renders, it switches MainLights off and HeadCamLight on, then undoes the swap
 * after rendering.
 */
using UnityEngine;

public class FollowTransformRelative : MonoBehaviour
{
    public Transform Target;
    public Transform LookAtPoint;
    
    Vector3 Offset;
    public Light[] MainLights;
    public Light HeadCamLight;

    public void Awake()
    {
        Offset = transform.position - Target.transform.position;
        HeadCamLight.enabled = false;
    }
    
    public void Update()
    {
        // Unscaled time keeps the follow moving even while Time.timeScale is zero.
        transform.position = Vector3.Lerp(transform.position, Target.position + Offset, 10 * Time.unscaledDeltaTime);
        transform.LookAt(LookAtPoint);
    }

    private void OnPreCull()
    {
        foreach (Light light in MainLights)
        {
            light.enabled = false;
        }
        HeadCamLight.enabled = true;
    }

    private void OnPostRender()
    {
        foreach (Light light in MainLights)
        {
            light.enabled = true;
        }

        HeadCamLight.enabled = false;
    }
}
