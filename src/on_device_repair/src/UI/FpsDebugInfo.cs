/*
 * Toggleable debug overlay that counts frames and, about once a second, shows the average frame
 * rate over that span; a static instance set in Start lets Show toggle it.
 */
using TMPro;
using UnityEngine;

public class FpsDebugInfo : MonoBehaviour
{
    public TextMeshProUGUI Text;

    private bool _runs;

    private static FpsDebugInfo _info;

    private float updateInterval = 1f;

    private double lastInterval;

    private int frames;

    public void Start()
    {
        // Show uses this instance, so it works only after Start has run.
        _info = this;
        gameObject.SetActive(false);
    }

    public static void Show()
    {
        // Activation and the running flag flip together, so each call turns the overlay on or off.
        _info.gameObject.SetActive(!_info._runs);
        _info._runs = !_info._runs;
    }

    private void Update()
    {
        if (_runs)
        {
            frames++;
            float realtimeSinceStartup = Time.realtimeSinceStartup;
            if (realtimeSinceStartup > lastInterval + updateInterval)
            {
                // E.g. 120 frames over 2.0 seconds shows "60.00 fps"; lastInterval starts at 0, so
                // the first reading averages over the time since startup.
                Text.text = ((float)frames / (realtimeSinceStartup - lastInterval)).ToString("f2") + " fps";
                frames = 0;
                lastInterval = realtimeSinceStartup;
            }
        }
    }
}
