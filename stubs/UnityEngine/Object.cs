// Stand-in for the Unity engine: Object, the base of everything the engine owns
// (name, Instantiate as a deep copy, Destroy at end of frame, a destroyed object compares equal to null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal int instanceId = ++nextId;
		internal bool destroyed;
		internal bool destroyPending;
		string m_name = "";

		public string name
		{
			get { Component c = this as Component; return c != null && c.m_gameObject != null ? c.m_gameObject.name : m_name; }
			set { Component c = this as Component; if (c != null && c.m_gameObject != null) c.m_gameObject.name = value; else m_name = value ?? ""; }
		}

		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// ---- Destroy ----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (t > 0f) { Engine.DestroyLater(obj, Time.time + t); return; }
			if (obj.destroyPending) return;
			obj.destroyPending = true;
			Engine.pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored here and any object is destroyed at once,
		/// whereas Unity refuses to destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			// Given a child, this stub marks its root as kept, whereas Unity keeps only root
			// objects or components on them and just warns for a child.
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.Live())
			{
				if (!go.activeInHierarchy) continue;
				// Only components are matched, here and in FindObjectsOfType, so
				// typeof(GameObject) finds nothing, whereas Unity returns the active game objects.
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in Engine.Live())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
			}
			return list.ToArray();
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp != null) go = comp.gameObject;
			if (go == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.instanceId = ++nextId;
				copy.destroyed = copy.destroyPending = false;
				copy.m_name = original.m_name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			Engine.BeginDeferAwake();
			GameObject clone;
			try
			{
				clone = CloneTree(go, null, map);
				clone.name = go.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Value is Component && !(pair.Value is Transform)) RepointFields(pair.Value, map);
			}
			finally
			{
				Engine.EndDeferAwake();
			}
			return comp != null ? map[comp] : clone;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
			if (go != null)
			{
				go.transform.position = position;
				go.transform.rotation = rotation;
			}
			return o;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, true);
			map[src] = go;
			go.layer = src.layer;
			go.tag = src.tag;
			go.m_active = src.m_active;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			if (parent != null) t.SetParentRaw(parent);
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			for (int i = 1; i < src.components.Count; i++)
			{
				Component sc = src.components[i];
				if (sc.destroyed) continue;
				Component cc = (Component)sc.MemberwiseClone();
				cc.instanceId = ++nextId;
				cc.destroyed = cc.destroyPending = false;
				cc.m_gameObject = go;
				MonoBehaviour mb = cc as MonoBehaviour;
				if (mb != null) mb.ResetEngineState();
				map[sc] = cc;
				go.components.Add(cc);
				Engine.Added(cc);
			}
			foreach (Transform child in st.children.ToArray())
				if (!child.gameObject.destroyed) CloneTree(child.gameObject, t, map);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] fields;
			if (fieldCache.TryGetValue(type, out fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					list.Add(f);
			fields = list.ToArray();
			fieldCache[type] = fields;
			return fields;
		}

		// Fields that pointed inside the copied tree point to the copies; arrays and lists get their own copy.
		// As Unity copies no delegate or other collection, those start empty. Unity makes the copy anew and copies what it
		// serializes: an object a field holds that it does not serialize is the one a new component makes, not the original's.
		static void RepointFields(Object clone, Dictionary<Object, Object> map)
		{
			object blank = null;
			foreach (FieldInfo f in FieldsOf(clone.GetType()))
			{
				object v = f.GetValue(clone);
				if (v == null) continue;
				Object o = v as Object;
				if (o != null)
				{
					Object mapped;
					if (map.TryGetValue(o, out mapped)) f.SetValue(clone, mapped);
				}
				else if (v is Array)
				{
					Array a = (Array)((Array)v).Clone();
					if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
						for (int i = 0; i < a.Length; i++)
						{
							Object e = a.GetValue(i) as Object;
							Object mapped;
							if (e != null && map.TryGetValue(e, out mapped)) a.SetValue(mapped, i);
						}
					f.SetValue(clone, a);
				}
				else if (v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
				{
					IList src = (IList)v;
					IList copy = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in src)
					{
						Object mapped;
						copy.Add(e is Object && map.TryGetValue((Object)e, out mapped) ? mapped : e);
					}
					f.SetValue(clone, copy);
				}
				else if (v is Delegate)
				{
					f.SetValue(clone, null);
				}
				else if (v is ICollection && v.GetType().GetConstructor(Type.EmptyTypes) != null)
				{
					f.SetValue(clone, Activator.CreateInstance(v.GetType()));
				}
				else if (v.GetType().IsClass && !(v is string) && (f.IsNotSerialized || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)))
				{
					if (blank == null) blank = Activator.CreateInstance(clone.GetType(), true);
					f.SetValue(clone, f.GetValue(blank));
				}
			}
		}
	}
}
