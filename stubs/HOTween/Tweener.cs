// Stand-in for HOTween (Holoville.HOTween): Tweener, which moves named fields or properties of one
// target (float, int, Vector2, Vector3, Color, Rect, Quaternion) from their start to their end values.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public class Tweener : ABSTweenComponent
	{
		internal sealed class Prop
		{
			internal string name;
			internal ABSTweenPlugin plugin;
			internal EaseType ease;
			internal FieldInfo field;
			internal PropertyInfo property;
			internal Type type;
			internal float[] start, end;

			internal object Get(object target) { return field != null ? field.GetValue(target) : property.GetValue(target, null); }

			internal void Set(object target, float[] value)
			{
				object v = Values.FromArray(type, value);
				if (field != null) field.SetValue(target, v);
				else property.SetValue(target, v, null);
			}
		}

		readonly object target;
		internal readonly List<Prop> props = new List<Prop>();
		readonly bool speedBased;
		EaseType ease;

		internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
		{
			this.target = target;
			fullDuration = duration;
			ease = parms.ease;
			speedBased = parms.speedBased;
			parms.settings.ApplyTo(this);
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (KeyValuePair<string, ABSTweenPlugin> pair in parms.props)
			{
				var p = new Prop { name = pair.Key, plugin = pair.Value, ease = pair.Value.ease ?? ease };
				for (Type t = target.GetType(); t != null && p.type == null; t = t.BaseType)
				{
					p.property = t.GetProperty(pair.Key, flags | BindingFlags.DeclaredOnly);
					p.field = p.property == null ? t.GetField(pair.Key, flags | BindingFlags.DeclaredOnly) : null;
					p.type = p.property != null ? p.property.PropertyType : p.field != null ? p.field.FieldType : null;
				}
				if (p.type == null)
				{
					Debug.LogWarning("HOTween: " + target.GetType().Name + " has no field or property named " + pair.Key);
					continue;
				}
				props.Add(p);
				if (!isFrom) continue;
				p.end = Values.ToArray(p.Get(target));
				p.start = p.plugin.End(p.end);
				p.Set(target, p.start);
			}
		}

		public EaseType easeType
		{
			get { return ease; }
			set
			{
				ease = value;
				foreach (Prop p in props) p.ease = value;
			}
		}

		internal override void Startup()
		{
			foreach (Prop p in props)
			{
				if (p.start != null) continue;
				p.start = Values.ToArray(p.Get(target));
				p.end = p.plugin.End(p.start);
				if (p.type != typeof(Quaternion)) continue;
				for (int i = 0; i < p.start.Length; i++)
				{
					while (p.end[i] - p.start[i] > 180f) p.start[i] += 360f;
					while (p.end[i] - p.start[i] < -180f) p.start[i] -= 360f;
				}
			}
			if (speedBased && props.Count > 0)
			{
				float distance = props[0].plugin.Distance(props[0].start, props[0].end);
				fullDuration = fullDuration > 0f ? distance / fullDuration : 0f;
			}
			if (owner == null) HOTween.Overwrite(this);
		}

		internal override void Apply(int loop, float pos)
		{
			UnityEngine.Object unityTarget = target as UnityEngine.Object;
			if (!ReferenceEquals(unityTarget, null) && unityTarget == null)
			{
				Kill();
				return;
			}
			foreach (Prop p in props.ToArray())
				p.Set(target, p.plugin.At(p.start, p.end, Eased(p.ease, loop, pos)));
		}

		internal bool SameTarget(Tweener other) { return ReferenceEquals(target, other.target); }
	}
}
