// Stand-in for HOTween (Holoville.HOTween): plug-ins, each the end value of one tweened property
// and how to get there. The tweener keeps the start value; a plug-in can serve several tweeners.
using System;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
	public abstract class ABSTweenPlugin
	{
		internal readonly object endValue;
		internal readonly EaseType? ease;
		internal readonly bool isRelative;
		internal int axis = -1;

		internal ABSTweenPlugin(object endValue, EaseType? ease, bool isRelative)
		{
			this.endValue = endValue;
			this.ease = ease;
			this.isRelative = isRelative;
		}

		internal virtual float[] End(float[] start)
		{
			float[] v = Values.ToArray(endValue);
			float[] end = (float[])start.Clone();
			if (axis >= 0) end[axis] = isRelative ? start[axis] + v[0] : v[0];
			else for (int i = 0; i < end.Length && i < v.Length; i++) end[i] = isRelative ? start[i] + v[i] : v[i];
			return end;
		}

		internal virtual float[] At(float[] start, float[] end, float e)
		{
			float[] r = new float[start.Length];
			for (int i = 0; i < r.Length; i++) r[i] = start[i] + (end[i] - start[i]) * e;
			return r;
		}

		internal virtual float Distance(float[] start, float[] end)
		{
			float d = 0f;
			for (int i = 0; i < start.Length; i++) d += (end[i] - start[i]) * (end[i] - start[i]);
			return (float)Math.Sqrt(d);
		}
	}

	// A plain value given to TweenParms.Prop.
	internal sealed class PlugValue : ABSTweenPlugin
	{
		internal PlugValue(object endValue, bool isRelative) : base(endValue, null, isRelative) { }
	}

	public class PlugFloat : ABSTweenPlugin
	{
		public PlugFloat(float p_endVal, EaseType p_easeType, bool p_isRelative) : base(p_endVal, p_easeType, p_isRelative) { }
	}

	public class PlugInt : ABSTweenPlugin
	{
		public PlugInt(int p_endVal, EaseType p_easeType, bool p_isRelative) : base(p_endVal, p_easeType, p_isRelative) { }
	}

	public class PlugVector2 : ABSTweenPlugin
	{
		public PlugVector2(Vector2 p_endVal, EaseType p_easeType, bool p_isRelative) : base(p_endVal, p_easeType, p_isRelative) { }
	}

	public class PlugVector3 : ABSTweenPlugin
	{
		public PlugVector3(Vector3 p_endVal) : base(p_endVal, null, false) { }
		public PlugVector3(Vector3 p_endVal, EaseType p_easeType, bool p_isRelative) : base(p_endVal, p_easeType, p_isRelative) { }
	}

	public class PlugColor : ABSTweenPlugin
	{
		public PlugColor(Color p_endVal, EaseType p_easeType) : base(p_endVal, p_easeType, false) { }
		public PlugColor(Color p_endVal, EaseType p_easeType, bool p_isRelative) : base(p_endVal, p_easeType, p_isRelative) { }
	}
}

namespace Holoville.HOTween.Plugins
{
	using Holoville.HOTween.Plugins.Core;

	// One axis of a Vector3; the other two keep their start values.
	public class PlugVector3X : ABSTweenPlugin
	{
		public PlugVector3X(float p_endVal) : base(p_endVal, null, false) { axis = 0; }
		public PlugVector3X(float p_endVal, EaseType p_easeType, bool p_isRelative) : base(p_endVal, p_easeType, p_isRelative) { axis = 0; }
	}

	// One axis of a Vector3; the other two keep their start values.
	public class PlugVector3Y : ABSTweenPlugin
	{
		public PlugVector3Y(float p_endVal) : base(p_endVal, null, false) { axis = 1; }
		public PlugVector3Y(float p_endVal, EaseType p_easeType, bool p_isRelative) : base(p_endVal, p_easeType, p_isRelative) { axis = 1; }
	}

	// One axis of a Vector3; the other two keep their start values.
	public class PlugVector3Z : ABSTweenPlugin
	{
		public PlugVector3Z(float p_endVal) : base(p_endVal, null, false) { axis = 2; }
		public PlugVector3Z(float p_endVal, EaseType p_easeType, bool p_isRelative) : base(p_endVal, p_easeType, p_isRelative) { axis = 2; }
	}

	// A rotation given as Euler angles; the angles are tweened, each the short way round.
	public class PlugQuaternion : ABSTweenPlugin
	{
		public PlugQuaternion(Vector3 p_endVal, EaseType p_easeType, bool p_isRelative) : base(p_endVal, p_easeType, p_isRelative) { }
	}

	// Shakes around the start value by up to the given amount on each axis, dying down to the start.
	public class PlugVector3Shake : ABSTweenPlugin
	{
		const int Shakes = 8;

		public PlugVector3Shake(Vector3 p_shakeVal, EaseType p_easeType, bool p_isRelative) : base(p_shakeVal, p_easeType, p_isRelative) { }

		internal override float[] End(float[] start) { return (float[])start.Clone(); }

		internal override float[] At(float[] start, float[] end, float e)
		{
			float[] amount = Values.ToArray(endValue);
			float wave = (float)Math.Sin(e * Shakes * 2 * Math.PI) * (1f - e);
			float[] r = (float[])start.Clone();
			for (int i = 0; i < r.Length && i < amount.Length; i++) r[i] += amount[i] * wave;
			return r;
		}
	}

	// Moves along the given points (straight segments, or a curve through them), at even speed.
	public class PlugVector3Path : ABSTweenPlugin
	{
		readonly Vector3[] path;
		readonly PathType pathType;
		int lockedAxis = -1;

		public PlugVector3Path(Vector3[] p_path, EaseType p_easeType, bool p_isRelative, PathType p_pathType)
			: base(p_path[p_path.Length - 1], p_easeType, p_isRelative)
		{
			path = (Vector3[])p_path.Clone();
			pathType = p_pathType;
		}

		public PlugVector3Path LockPosition(Axis p_lockPositionAxis)
		{
			// Only Axis.Z is locked in this stub; any other value, X or Y included, locks no axis.
			// HOTween treats Axis as flags and keeps each named axis, alone or combined, at its
			// start value.
			lockedAxis = p_lockPositionAxis == Axis.Z ? 2 : -1;
			return this;
		}

		Vector3 Point(int i, float[] start)
		{
			Vector3 p = path[Math.Max(0, Math.Min(path.Length - 1, i))];
			return isRelative ? p + new Vector3(start[0], start[1], start[2]) : p;
		}

		internal override float[] At(float[] start, float[] end, float e)
		{
			int n = path.Length - 1;
			float[] r = (float[])start.Clone();
			Vector3 v = Point(0, start);
			if (n > 0)
			{
				float[] lengths = new float[n];
				float total = 0f;
				for (int i = 0; i < n; i++) total += lengths[i] = (Point(i + 1, start) - Point(i, start)).magnitude;
				float d = Mathf.Clamp01(e) * total;
				int seg = 0;
				while (seg < n - 1 && d > lengths[seg]) d -= lengths[seg++];
				float t = lengths[seg] > 0f ? Mathf.Clamp01(d / lengths[seg]) : 1f;
				Vector3 p1 = Point(seg, start), p2 = Point(seg + 1, start);
				if (pathType == PathType.Linear) v = p1 + (p2 - p1) * t;
				else
				{
					Vector3 p0 = Point(seg - 1, start), p3 = Point(seg + 2, start);
					float t2 = t * t, t3 = t2 * t;
					v = 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
				}
			}
			r[0] = v.x;
			r[1] = v.y;
			r[2] = v.z;
			if (lockedAxis >= 0) r[lockedAxis] = start[lockedAxis];
			return r;
		}

		internal override float Distance(float[] start, float[] end)
		{
			float total = 0f;
			for (int i = 0; i < path.Length - 1; i++) total += (Point(i + 1, start) - Point(i, start)).magnitude;
			return total;
		}
	}
}
