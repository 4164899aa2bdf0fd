// Stand-in for the Unity engine's value types, in Unity's memory layout (native code reads them).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	[StructLayout (LayoutKind.Sequential)]
	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString () => $"({x:F1}, {y:F1})";
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 Lerp (Vector3 a, Vector3 b, float t)
		{
			t = Math.Clamp (t, 0, 1);
			return new Vector3 (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public override string ToString () => $"({x:F2}, {y:F2}, {z:F2})";
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4 (float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static implicit operator Vector3 (Vector4 v) => new Vector3 (v.x, v.y, v.z);
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion (float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity => new Quaternion (0, 0, 0, 1);

		/// <summary>
		/// Spherical interpolation along the shorter arc, t clamped to [0, 1].
		/// </summary>
		public static Quaternion Slerp (Quaternion a, Quaternion b, float t)
		{
			t = Math.Clamp (t, 0, 1);
			double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			double sign = dot < 0 ? -1 : 1;
			dot = Math.Min (Math.Abs (dot), 1);
			double angle = Math.Acos (dot), sin = Math.Sin (angle);
			double wa = sin < 1e-6 ? 1 - t : Math.Sin ((1 - t) * angle) / sin;
			double wb = (sin < 1e-6 ? t : Math.Sin (t * angle) / sin) * sign;
			var q = new double[] { wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w };
			double length = Math.Sqrt (q[0] * q[0] + q[1] * q[1] + q[2] * q[2] + q[3] * q[3]);
			return new Quaternion ((float)(q[0] / length), (float)(q[1] / length), (float)(q[2] / length), (float)(q[3] / length));
		}

		public override string ToString () => $"({x:F3}, {y:F3}, {z:F3}, {w:F3})";
	}

	/// <summary>
	/// Column-major, as in Unity: m[row][column] is field m{row}{column}, stored column by column.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

		public Vector4 GetColumn (int index)
		{
			switch (index) {
			case 0: return new Vector4 (m00, m10, m20, m30);
			case 1: return new Vector4 (m01, m11, m21, m31);
			case 2: return new Vector4 (m02, m12, m22, m32);
			case 3: return new Vector4 (m03, m13, m23, m33);
			default: throw new IndexOutOfRangeException ("Invalid column index!");
			}
		}
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct Rect
	{
		public float x, y, width, height;

		public Rect (float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct Color32
	{
		public byte r, g, b, a;

		public Color32 (byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}
}
