// A stand-in for the Unity engine's animation clips and curves, not the engine itself: a clip
// animates its object's transform position and scale along linear curves. It holds only what the
// project's scripts, example and tests call.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        internal float length { get { return keys.Length > 0 ? keys[keys.Length - 1].time : 0; } }

        /// <summary>Linear between the keys, held at the first and last values past the ends.</summary>
        internal float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * t;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class AnimationClip
    {
        private readonly Dictionary<string, AnimationCurve> curves = new Dictionary<string, AnimationCurve>();

        /// <summary>The time of the last key of the longest curve.</summary>
        public float length
        {
            get
            {
                float length = 0;
                foreach (AnimationCurve curve in curves.Values)
                {
                    length = Mathf.Max(length, curve.length);
                }
                return length;
            }
        }

        /// <summary>Animates localPosition.x|y|z or localScale.x|y|z of the object's own transform.</summary>
        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
        {
            curves[propertyName] = curve;
        }

        public void SampleAnimation(GameObject go, float time)
        {
            Transform t = go.transform;
            foreach (KeyValuePair<string, AnimationCurve> pair in curves)
            {
                bool scale = pair.Key.StartsWith("localScale");
                Vector3 v = scale ? t.localScale : t.position;
                float value = pair.Value.Evaluate(time);
                switch (pair.Key[pair.Key.Length - 1])
                {
                    case 'x': v.x = value; break;
                    case 'y': v.y = value; break;
                    default: v.z = value; break;
                }
                if (scale)
                {
                    t.localScale = v;
                }
                else
                {
                    t.position = v;
                }
            }
        }
    }
}
