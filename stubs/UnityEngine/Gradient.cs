// Stand-in for UnityEngine.Gradient (Unity engine): colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            // The caller's arrays are kept by reference, so later edits to them change this
            // gradient. Unity copies keys in and hands out copies from colorKeys and alphaKeys.
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float time)
        {
            if (colorKeys == null || colorKeys.Length == 0)
            {
                return Color.white;
            }
            if (time <= colorKeys[0].time)
            {
                return colorKeys[0].color;
            }
            for (int i = 0; i < colorKeys.Length - 1; i++)
            {
                GradientColorKey a = colorKeys[i];
                GradientColorKey b = colorKeys[i + 1];
                if (time <= b.time)
                {
                    float span = b.time - a.time;
                    return Color.Lerp(a.color, b.color, span > 0f ? (time - a.time) / span : 1f);
                }
            }
            return colorKeys[colorKeys.Length - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            if (alphaKeys == null || alphaKeys.Length == 0)
            {
                return 1f;
            }
            if (time <= alphaKeys[0].time)
            {
                return alphaKeys[0].alpha;
            }
            for (int i = 0; i < alphaKeys.Length - 1; i++)
            {
                GradientAlphaKey a = alphaKeys[i];
                GradientAlphaKey b = alphaKeys[i + 1];
                if (time <= b.time)
                {
                    float span = b.time - a.time;
                    return Mathf.Lerp(a.alpha, b.alpha, span > 0f ? (time - a.time) / span : 1f);
                }
            }
            return alphaKeys[alphaKeys.Length - 1].alpha;
        }
    }
}
