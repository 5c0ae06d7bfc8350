// A stand-in for the Unity engine, not the engine: the value types and maths helpers the scripts use.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Imitates the Unity value types and maths helpers the effect scripts use, with plain
	/// component-wise arithmetic for vectors and colours, Hamilton products for quaternions, a
	/// matrix indexer that maps (row, column) to row + column * 4, and random ranges drawn from one
	/// shared, unseeded System.Random, so drawn values differ from run to run.
	/// </summary>
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 operator *(Vector2 v, float f)
		{
			return new Vector2(v.x * f, v.y * f);
		}

		public override string ToString()
		{
			return string.Format("({0:F2}, {1:F2})", x, y);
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

		public Vector3(float x, float y)
		{
			this.x = x;
			this.y = y;
			this.z = 0;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }

		public void Set(float new_x, float new_y, float new_z)
		{
			x = new_x;
			y = new_y;
			z = new_z;
		}

		public float sqrMagnitude
		{
			get { return x * x + y * y + z * z; }
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 v, float f)
		{
			return new Vector3(v.x * f, v.y * f, v.z * f);
		}

		public override bool Equals(object other)
		{
			if (!(other is Vector3)) return false;
			var v = (Vector3)other;
			return x == v.x && y == v.y && z == v.z;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(x, y, z);
		}

		public override string ToString()
		{
			return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		// q * v * conjugate(q), for a unit q.
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
			return new Vector3(r.x, r.y, r.z);
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n == 0) return identity;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		// The rotation that turns +z to forward and +y as near to up as it can.
		public void SetLookRotation(Vector3 forward, Vector3 up)
		{
			// A zero forward normalises to zero here, every axis comes out zero and the last
			// branch yields (0, 0, 0.5, 0); Unity instead logs that the viewing vector is zero and
			// gives the identity.
			Vector3 f = Normalize(forward);
			Vector3 r = Normalize(Vector3.Cross(up, f));
			Vector3 u = Vector3.Cross(f, r);
			float trace = r.x + u.y + f.z;
			if (trace > 0) {
				float s = (float)Math.Sqrt(trace + 1) * 2;
				w = 0.25f * s; x = (u.z - f.y) / s; y = (f.x - r.z) / s; z = (r.y - u.x) / s;
			} else if (r.x > u.y && r.x > f.z) {
				float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
				w = (u.z - f.y) / s; x = 0.25f * s; y = (u.x + r.y) / s; z = (f.x + r.z) / s;
			} else if (u.y > f.z) {
				float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
				w = (f.x - r.z) / s; x = (u.x + r.y) / s; y = 0.25f * s; z = (f.y + u.z) / s;
			} else {
				float s = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
				w = (r.y - u.x) / s; x = (f.x + r.z) / s; y = (f.y + u.z) / s; z = 0.25f * s;
			}
		}

		private static Vector3 Normalize(Vector3 v)
		{
			float len = (float)Math.Sqrt(v.sqrMagnitude);
			return len > 0 ? v * (1 / len) : Vector3.zero;
		}

		public override bool Equals(object other)
		{
			if (!(other is Quaternion)) return false;
			var q = (Quaternion)other;
			return x == q.x && y == q.y && z == q.z && w == q.w;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(x, y, z, w);
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = 1;
		}

		public static Color white { get { return new Color(1, 1, 1, 1); } }

		public static Color operator *(Color a, Color b)
		{
			return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
		}

		public override string ToString()
		{
			return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	public struct Matrix4x4
	{
		private float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

		public float this[int row, int column]
		{
			get {
				switch (row + column * 4) {
				case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
				case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
				case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
				case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
				default: throw new IndexOutOfRangeException();
				}
			}
			set {
				switch (row + column * 4) {
				case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
				case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
				case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
				case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
				default: throw new IndexOutOfRangeException();
				}
			}
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var m = new Matrix4x4();
			for (int row = 0; row < 4; row++) {
				for (int column = 0; column < 4; column++) {
					float sum = 0;
					for (int k = 0; k < 4; k++) sum += a[row, k] * b[k, column];
					m[row, column] = sum;
				}
			}
			return m;
		}
	}

	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		public float GetDistanceToPoint(Vector3 point)
		{
			return normal.x * point.x + normal.y * point.y + normal.z * point.z + distance;
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f)
		{
			return (float)Math.Sin(f);
		}
	}

	public static class Random
	{
		private static readonly System.Random ms_random = new System.Random();

		// Both ends included.
		public static float Range(float min, float max)
		{
			return min + (float)((double)ms_random.Next() / (int.MaxValue - 1) * ((double)max - min));
		}

		// The max is excluded.
		public static int Range(int min, int max)
		{
			return max <= min ? min : ms_random.Next(min, max);
		}
	}
}
