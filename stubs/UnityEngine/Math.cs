// A stand-in for the Unity engine: vectors, turns and the maths that the scripts call.
// The world is flat: a Quaternion holds only a turn about the vertical axis, in degrees, clockwise seen from above.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public override string ToString() { return string.Format("({0:0.0}, {1:0.0}, {2:0.0})", x, y, z); }
    }

    public struct Quaternion
    {
        private readonly float _degrees;
        private Quaternion(float degrees) { _degrees = degrees % 360f; }
        public static Quaternion identity { get { return new Quaternion(0); } }
        /// <summary>
        /// Only the sign of axis.y is read, so here a horizontal axis still gives a turn about the
        /// vertical; Unity turns about the axis given.
        /// </summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis) { return new Quaternion(axis.y < 0 ? -angle : angle); }
        public static Quaternion LookRotation(Vector3 forward) { return new Quaternion(Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg); }
        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q._degrees); }
        public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a._degrees + b._degrees); }
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float sin = Mathf.Sin(q._degrees * Mathf.Deg2Rad), cos = Mathf.Cos(q._degrees * Mathf.Deg2Rad);
            return new Vector3(v.x * cos + v.z * sin, v.y, v.z * cos - v.x * sin);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180), Rad2Deg = (float)(180 / Math.PI);
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Atan(float f) { return (float)Math.Atan(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        /// <summary>
        /// Math.Clamp throws when min exceeds max; Unity's Mathf.Clamp does not throw.
        /// </summary>
        public static int Clamp(int value, int min, int max) { return Math.Clamp(value, min, max); }
        public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    }
}
