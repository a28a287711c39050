// Stand-in for UnityEngine.Audio.AudioMixerGroup (Unity engine): an output group of a mixer; only referenced.
namespace UnityEngine.Audio
{
    /// <summary>
    /// Unlike Unity's, this stub has no audioMixer property.
    /// </summary>
    public class AudioMixerGroup : Object
    {
    }
}
