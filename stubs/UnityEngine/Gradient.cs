// Stand-in for UnityEngine.Gradient (Unity engine): colour and alpha keys, blended as Unity's Evaluate does.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Colour keys and alpha keys are each looked up on their own and blended into one Color.
    /// </summary>
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            this.alphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        /// <summary>The colour at time t (0..1), linear between the keys on either side.</summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            var ck = colorKeys.OrderBy(k => k.time).ToArray();
            if (ck.Length > 0)
            {
                c = ck[ck.Length - 1].color;
                if (time <= ck[0].time) c = ck[0].color;
                else for (int i = 1; i < ck.Length; i++)
                    if (time <= ck[i].time)
                    {
                        float span = ck[i].time - ck[i - 1].time;
                        // Blending is always linear here, since this stub has no mode, whereas
                        // Unity's Gradient can be set to a fixed mode that steps from key to key.
                        c = Color.Lerp(ck[i - 1].color, ck[i].color, span > 0f ? (time - ck[i - 1].time) / span : 1f);
                        break;
                    }
            }
            float a = 1f;
            var ak = alphaKeys.OrderBy(k => k.time).ToArray();
            if (ak.Length > 0)
            {
                a = ak[ak.Length - 1].alpha;
                if (time <= ak[0].time) a = ak[0].alpha;
                else for (int i = 1; i < ak.Length; i++)
                    if (time <= ak[i].time)
                    {
                        float span = ak[i].time - ak[i - 1].time;
                        a = Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, span > 0f ? (time - ak[i - 1].time) / span : 1f);
                        break;
                    }
            }
            c.a = a;
            return c;
        }
    }
}
