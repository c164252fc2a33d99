// Stand-in for HOTween (Holoville.HOTween): the tweened value types as arrays of floats and back.
using System;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	internal static class Values
	{
		internal static float[] ToArray(object v)
		{
			if (v is Vector2) { Vector2 a = (Vector2)v; return new[] { a.x, a.y }; }
			if (v is Vector3) { Vector3 a = (Vector3)v; return new[] { a.x, a.y, a.z }; }
			if (v is Color) { Color a = (Color)v; return new[] { a.r, a.g, a.b, a.a }; }
			if (v is Rect) { Rect a = (Rect)v; return new[] { a.x, a.y, a.width, a.height }; }
			if (v is Quaternion) return ToArray(((Quaternion)v).eulerAngles);
			return new[] { Convert.ToSingle(v) };
		}

		internal static object FromArray(Type type, float[] a)
		{
			if (type == typeof(float)) return a[0];
			if (type == typeof(int)) return (int)Math.Round(a[0]);
			if (type == typeof(Vector2)) return new Vector2(a[0], a[1]);
			if (type == typeof(Vector3)) return new Vector3(a[0], a[1], a[2]);
			if (type == typeof(Color)) return new Color(a[0], a[1], a[2], a[3]);
			if (type == typeof(Rect)) return new Rect(a[0], a[1], a[2], a[3]);
			if (type == typeof(Quaternion)) return Quaternion.Euler(a[0], a[1], a[2]);
			// Any other type is built from the first float alone, whereas HOTween has separate
			// plugins for types such as string and Vector4.
			return Convert.ChangeType(a[0], type);
		}
	}
}
