// A stand-in for the game engine, not the engine: vectors, colours, Mathf and animation curves.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) =>
            new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0f, 0f, 0f);
    }

    public static class ColorUtility
    {
        /// <summary>Reads "#RRGGBB"; anything else gives false.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Only a seven-character "#RRGGBB" string parses in this stub, unlike Unity, which
            // also reads #RGB, #RGBA, #RRGGBBAA and colour names such as "red".
            if (htmlString == null || htmlString.Length != 7 || htmlString[0] != '#'
                || !int.TryParse(htmlString.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
                return false;
            color = new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);

        /// <summary>From a to b, with t clamped to 0..1.</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        /// <summary>From a to b along a cubic ease in and out, with t clamped to 0..1.</summary>
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> keyList;

        public AnimationCurve() => keyList = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys) => keyList = new List<Keyframe>(keys);

        public Keyframe[] keys => keyList.ToArray();

        /// <summary>Adds a key with flat tangents, kept in time order; returns its index.</summary>
        public int AddKey(float time, float value)
        {
            int index = keyList.FindIndex(k => k.time > time);
            if (index < 0)
                index = keyList.Count;
            // A key at a time that already has a key is still inserted here, and with flat
            // tangents. Unity instead returns -1 for an existing time and computes smooth
            // tangents.
            keyList.Insert(index, new Keyframe(time, value));
            return index;
        }

        /// <summary>
        /// No keys gives 0, one key its value, outside the keys the nearest end value, and between two
        /// keys the cubic Hermite spline through them with their tangents.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keyList.Count == 0)
                return 0f;
            if (time <= keyList[0].time)
                return keyList[0].value;
            if (time >= keyList[keyList.Count - 1].time)
                return keyList[keyList.Count - 1].value;

            int i = keyList.FindIndex(k => k.time > time);
            Keyframe a = keyList[i - 1];
            Keyframe b = keyList[i];
            float span = b.time - a.time;
            float s = (time - a.time) / span;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * span * a.outTangent
                 + (3f * s2 - 2f * s3) * b.value + (s3 - s2) * span * b.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, slope, slope), new Keyframe(timeEnd, valueEnd, slope, slope));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }
}
