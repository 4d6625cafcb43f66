// Stand-in for the Unity engine's math types (UnityEngine): vectors, quaternions, matrices, colours, Mathf and
// Random, carried by System.Numerics. Only the members the project calls.
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static Vector2 one { get { return new Vector2(1, 1); } }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

		public float magnitude { get { return ((N.Vector3)this).Length(); } }
		public Vector3 normalized { get { return magnitude > 1e-5f ? this / magnitude : zero; } }
		public static float Dot(Vector3 a, Vector3 b) { return N.Vector3.Dot(a, b); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return (N.Vector3)a + (N.Vector3)b; }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return (N.Vector3)a - (N.Vector3)b; }
		public static Vector3 operator -(Vector3 a) { return -(N.Vector3)a; }
		public static Vector3 operator *(Vector3 a, float d) { return (N.Vector3)a * d; }
		public static Vector3 operator /(Vector3 a, float d) { return (N.Vector3)a / d; }

		public static implicit operator N.Vector3(Vector3 v) { return new N.Vector3(v.x, v.y, v.z); }
		public static implicit operator Vector3(N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
	}

	public struct Quaternion
	{
		internal N.Quaternion q;
		public static Quaternion identity { get { return new Quaternion { q = N.Quaternion.Identity }; } }

		// Unity's order: z, then x, then y, in degrees.
		public static Quaternion Euler(float x, float y, float z) {
			const float rad = (float)System.Math.PI / 180;
			return new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * rad, x * rad, z * rad) };
		}
		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }
		public static Quaternion Inverse(Quaternion r) { return new Quaternion { q = N.Quaternion.Inverse(r.q) }; }

		public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion { q = a.q * b.q }; }
		public static Vector3 operator *(Quaternion r, Vector3 v) { return N.Vector3.Transform(v, r.q); }
	}

	// Unity's matrices act on column vectors; System.Numerics' on row vectors, so products turn around.
	public struct Matrix4x4
	{
		internal N.Matrix4x4 m;
		public static Matrix4x4 identity { get { return new Matrix4x4 { m = N.Matrix4x4.Identity }; } }
		/// <summary>
		/// Takes no scale argument, unlike Unity's TRS, which takes a scale third; here the result
		/// is the rotation followed by the translation, at unit scale.
		/// </summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion rot) { return new Matrix4x4 { m = N.Matrix4x4.CreateFromQuaternion(rot.q) * N.Matrix4x4.CreateTranslation(pos) }; }
		public Matrix4x4 inverse { get { N.Matrix4x4.Invert(m, out var i); return new Matrix4x4 { m = i }; } }

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) { return new Matrix4x4 { m = b.m * a.m }; }
		public Vector3 MultiplyPoint3x4(Vector3 p) { return N.Vector3.Transform(p, m); }
		public Vector3 MultiplyVector(Vector3 v) { return N.Vector3.TransformNormal(v, m); }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1, 1, 1); } }

		public static Color operator *(Color x, Color y) { return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
		public static Color operator *(Color x, float d) { return new Color(x.r * d, x.g * d, x.b * d, x.a * d); }
		public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }

		// Saturation and value are not clamped, as with Unity's HDR conversion.
		public static Color HSVToRGB(float h, float s, float v) {
			System.Func<int, float> f = n => {
				float k = (n + h * 6) % 6;
				return v - v * s * System.Math.Max(0, System.Math.Min(k, System.Math.Min(4 - k, 1)));
			};
			return new Color(f(5), f(3), f(1));
		}

		public static void RGBToHSV(Color c, out float h, out float s, out float v) {
			v = System.Math.Max(c.r, System.Math.Max(c.g, c.b));
			float d = v - System.Math.Min(c.r, System.Math.Min(c.g, c.b));
			s = v > 0 ? d / v : 0;
			h = d == 0 ? 0 : v == c.r ? (c.g - c.b) / d : v == c.g ? 2 + (c.b - c.r) / d : 4 + (c.r - c.g) / d;
			h = Mathf.Repeat(h / 6, 1);
		}
	}

	public static class Mathf
	{
		public static float Repeat(float t, float length) { return t - (float)System.Math.Floor(t / length) * length; }
		public static int RoundToInt(float f) { return (int)System.Math.Round(f); }
		public static int CeilToInt(float f) { return (int)System.Math.Ceiling(f); }
		public static float Abs(float f) { return System.Math.Abs(f); }
		public static float Max(float a, float b) { return System.Math.Max(a, b); }
		public static int Min(int a, int b) { return System.Math.Min(a, b); }
	}

	public static class Random
	{
		static System.Random rng = new System.Random();
		/// <summary>
		/// System.Random.NextDouble never returns 1, so this stub's value lies in [0, 1) and Range
		/// below never reaches max. Unity's Random.value and float Random.Range both include their
		/// upper end.
		/// </summary>
		public static float value { get { return (float)rng.NextDouble(); } }
		public static float Range(float min, float max) { return min + value * (max - min); }
	}
}
