// Stand-in for UnityEngine.Gradient: color and alpha keys blended linearly over 0..1.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        // Copies, sorted by time.
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colorKeys.Clone();
            set
            {
                _colorKeys = (GradientColorKey[])value.Clone();
                Array.Sort(_colorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphaKeys.Clone();
            set
            {
                _alphaKeys = (GradientAlphaKey[])value.Clone();
                Array.Sort(_alphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        // The color keys give RGB and the alpha keys give A; before the first key and after the
        // last one the end key holds.
        public Color Evaluate(float time)
        {
            Color color = Color.white;
            if (_colorKeys.Length > 0)
            {
                int i = Segment(_colorKeys.Length, k => _colorKeys[k].time, time, out float t);
                color = Color.LerpUnclamped(_colorKeys[i].color, _colorKeys[Math.Min(i + 1, _colorKeys.Length - 1)].color, t);
            }
            float alpha = 1f;
            if (_alphaKeys.Length > 0)
            {
                int i = Segment(_alphaKeys.Length, k => _alphaKeys[k].time, time, out float t);
                alpha = Mathf.LerpUnclamped(_alphaKeys[i].alpha, _alphaKeys[Math.Min(i + 1, _alphaKeys.Length - 1)].alpha, t);
            }
            return new Color(color.r, color.g, color.b, alpha);
        }

        // The key that starts the span holding time, and how far (0..1) time is along that span.
        private static int Segment(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (time <= timeOf(0)) return 0;
            if (time >= timeOf(count - 1)) return count - 1;
            int i = 0;
            while (time >= timeOf(i + 1)) i++;
            float span = timeOf(i + 1) - timeOf(i);
            t = span > 0f ? (time - timeOf(i)) / span : 0f;
            return i;
        }
    }
}
