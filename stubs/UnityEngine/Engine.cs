// Stand-in for the Unity engine: the player loop. Scenes registered by name, objects alive,
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, Destroy.
// Public entry for the Player program and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		class Invocation
		{
			public MonoBehaviour target;
			public string methodName;
			public float due;
			public float rate;
			public bool cancelled;
		}

		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> timedDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		const float FixedStep = 0.02f;
		static float fixedTime;
		static int deferDepth;
		static bool stepping, inEndOfFrame;
		static string pendingScene;

		// ---- public entry ----

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		public static void SetPersistentDataPath(string path) { Application.SetPersistentDataPath(path); }

		// What Resources.Load finds under that path.
		public static void RegisterResource(string path, Object asset) { Resources.Register(path, asset); }

		// What AssetBundle.CreateFromMemory of these bytes holds.
		public static void RegisterAssetBundle(byte[] bytes, Object mainAsset, params Object[] assets) { AssetBundle.Register(bytes, mainAsset, assets); }

		public static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered.");
				return;
			}
			foreach (GameObject go in Live())
				if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
			Application.loadedLevelName = name;
			BeginDeferAwake();
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				EndDeferAwake();
			}
		}

		internal static void RequestLoad(string name)
		{
			if (stepping) pendingScene = name;
			else LoadScene(name);
		}

		public static void Step(float deltaTime)
		{
			stepping = true;
			try
			{
				Time.Advance(deltaTime);
				for (int i = timedDestroy.Count - 1; i >= 0; i--)
					if (Time.time >= timedDestroy[i].Value)
					{
						Object.Destroy(timedDestroy[i].Key);
						timedDestroy.RemoveAt(i);
					}

				MonoBehaviour[] list = behaviours.ToArray();
				foreach (MonoBehaviour mb in list)
					if (!mb.destroyed && mb.enableCalled && !mb.started)
					{
						mb.started = true;
						Message(mb, "Start");
					}
				// Fixed updates use a constant 0.02 s step, and nothing caps how many run in one
				// frame. Unity takes the step from Time.fixedDeltaTime and limits catch-up through
				// Time.maximumDeltaTime.
				for (fixedTime += Time.deltaTime; fixedTime >= FixedStep; fixedTime -= FixedStep)
					foreach (MonoBehaviour mb in list)
						if (!mb.destroyed && mb.enableCalled && mb.started) Message(mb, "FixedUpdate");
				foreach (MonoBehaviour mb in list)
					if (!mb.destroyed && mb.enableCalled && mb.started) Message(mb, "Update");

				RunInvokes();
				RunCoroutines(false);

				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (!mb.destroyed && mb.enableCalled && mb.started) Message(mb, "LateUpdate");

				// Unlike Unity's frame, this loop runs no OnGUI or rendering pass between
				// LateUpdate and the end-of-frame coroutines.
				inEndOfFrame = true;
				RunCoroutines(true);
				inEndOfFrame = false;

				while (pendingDestroy.Count > 0)
				{
					Object[] doomed = pendingDestroy.ToArray();
					pendingDestroy.Clear();
					foreach (Object o in doomed) DestroyNow(o);
				}
				behaviours.RemoveAll(b => b.destroyed);
				objects.RemoveAll(g => g.destroyed);
			}
			finally
			{
				stepping = false;
				inEndOfFrame = false;
			}
			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				LoadScene(name);
			}
		}

		// Frames are paced to the wall clock, as a player's are, so network answers and game time keep step.
		public static bool Run(float seconds, float deltaTime = 1f / 30f)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (float elapsed = 0f; elapsed < seconds - 1e-5f; elapsed += deltaTime)
			{
				if (Application.quitRequested) break;
				int ahead = (int)((elapsed - clock.Elapsed.TotalSeconds) * 1000);
				if (ahead > 0) System.Threading.Thread.Sleep(ahead);
				Step(deltaTime);
			}
			// The run ends as the application does, whether the game quit or not; prefabs kept inactive get no message.
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.m_gameObject.activeInHierarchy) Message(mb, "OnApplicationQuit");
			return Application.quitRequested;
		}

		public static void Reset()
		{
			// Until no root is left: an OnDestroy may make a new one (a singleton asked for again, as the Menu's BGM release
			// does).
			List<GameObject> roots;
			while ((roots = objects.FindAll(go => !go.destroyed && go.transform.parent == null)).Count > 0)
				foreach (GameObject go in roots) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			invokes.Clear();
			timedDestroy.Clear();
			deferred.Clear();
			pendingDestroy.Clear();
			coroutines.Clear();
			scenes.Clear();
			deferDepth = 0;
			fixedTime = 0f;
			pendingScene = null;
			Time.Reset();
			Application.Reset();
			Resources.Reset();
			AssetBundle.Reset();
		}

		// ---- objects ----

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static List<GameObject> Live()
		{
			return objects.FindAll(g => !g.destroyed);
		}

		internal static void Added(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			behaviours.Add(mb);
			if (deferDepth > 0) deferred.Add(mb);
			else Wake(mb);
		}

		internal static void BeginDeferAwake() { deferDepth++; }

		internal static void EndDeferAwake()
		{
			if (--deferDepth > 0) return;
			MonoBehaviour[] list = deferred.ToArray();
			deferred.Clear();
			foreach (MonoBehaviour mb in list) Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (mb.destroyed || mb.m_gameObject == null || !mb.m_gameObject.activeInHierarchy) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				Message(mb, "Awake");
			}
			if (!mb.destroyed && mb.m_enabled && !mb.enableCalled && mb.m_gameObject.activeInHierarchy)
			{
				mb.enableCalled = true;
				Message(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (!mb.enableCalled) return;
			mb.enableCalled = false;
			Message(mb, "OnDisable");
		}

		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			var list = new List<MonoBehaviour>();
			CollectAffected(go, list);
			foreach (MonoBehaviour mb in list)
			{
				if (active)
				{
					if (deferDepth == 0 || !deferred.Contains(mb)) Wake(mb);
				}
				else
				{
					Disable(mb);
					mb.StopAllCoroutines();
				}
			}
		}

		static void CollectAffected(GameObject go, List<MonoBehaviour> list)
		{
			foreach (Component c in go.components)
				if (c is MonoBehaviour && !c.destroyed) list.Add((MonoBehaviour)c);
			foreach (Transform t in go.transform.children.ToArray())
				if (t.gameObject.m_active) CollectAffected(t.gameObject, list);
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.awoken || mb.m_gameObject == null || !mb.m_gameObject.activeInHierarchy) return;
			if (mb.m_enabled) Wake(mb);
			else Disable(mb);
		}

		internal static void DestroyLater(Object obj, float time)
		{
			timedDestroy.Add(new KeyValuePair<Object, float>(obj, time));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				// As in Unity, the whole tree is disabled first; then each object's behaviours get OnDestroy
				// while its children still exist, and the children go after it.
				DisableTree(go);
				foreach (Component c in go.components.ToArray())
					if (!(c is Transform)) DestroyComponent(c);
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				Transform parent = go.transform.parent;
				if (parent != null) parent.children.Remove(go.transform);
				go.transform.destroyed = true;
				go.destroyed = true;
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			if (comp != null)
			{
				DestroyComponent(comp);
				if (comp.m_gameObject != null) comp.m_gameObject.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		static void DisableTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour) Disable((MonoBehaviour)c);
			foreach (Transform child in go.transform.children.ToArray()) DisableTree(child.gameObject);
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Disable(mb);
				mb.StopAllCoroutines();
				CancelInvoke(mb, null);
				if (mb.awoken) Message(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		// ---- messages ----

		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			string key = type.FullName + ":" + name + ":" + (value == null ? "" : value.GetType().FullName);
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null && t != typeof(object); t = t.BaseType)
			{
				MethodInfo none = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) none = m;
					else if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value)) found = m;
				}
				if (found == null) found = none;
			}
			methodCache[key] = found;
			return found;
		}

		static void Message(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, null);
			if (m == null) return;
			object result = Invoke(mb, m, null);
			IEnumerator routine = result as IEnumerator;
			// Any message whose method returns an IEnumerator is run as a coroutine here, Awake
			// and Update included. Unity allows a coroutine for Start but not for Awake or Update.
			if (routine != null && !mb.destroyed) mb.StartCoroutine(routine);
		}

		internal static bool Call(Component c, string name, object value)
		{
			MethodInfo m = FindMethod(c.GetType(), name, value);
			if (m == null) return false;
			Invoke(c, m, value);
			return true;
		}

		static object Invoke(object target, MethodInfo m, object value)
		{
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 1 ? new object[] { value } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour target, string methodName, float time, float rate)
		{
			invokes.Add(new Invocation { target = target, methodName = methodName, due = Time.time + time, rate = rate });
		}

		internal static void CancelInvoke(MonoBehaviour target, string methodName)
		{
			foreach (Invocation inv in invokes)
				if (inv.target == (object)target && (methodName == null || inv.methodName == methodName)) inv.cancelled = true;
			invokes.RemoveAll(i => i.cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour target, string methodName)
		{
			foreach (Invocation inv in invokes)
				if (!inv.cancelled && inv.target == (object)target && (methodName == null || inv.methodName == methodName)) return true;
			return false;
		}

		static void RunInvokes()
		{
			foreach (Invocation inv in invokes.ToArray())
			{
				if (inv.cancelled || inv.target.destroyed)
				{
					inv.cancelled = true;
					continue;
				}
				if (Time.time < inv.due) continue;
				if (inv.rate > 0f) inv.due += inv.rate;
				else inv.cancelled = true;
				if (!Call(inv.target, inv.methodName, null))
					Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.methodName + " couldn't be called.");
			}
			invokes.RemoveAll(i => i.cancelled);
		}

		// ---- coroutines ----

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.over) continue;
				bool ready;
				switch (c.wait)
				{
					case Coroutine.Wait.NextFrame: ready = !endOfFrame && Time.frameCount >= c.readyFrame; break;
					case Coroutine.Wait.Seconds: ready = !endOfFrame && Time.time >= c.resumeTime; break;
					case Coroutine.Wait.Child: ready = !endOfFrame && c.child.finished; break;
					case Coroutine.Wait.Waitable: ready = !endOfFrame && !c.waitable.keepWaiting; break;
					case Coroutine.Wait.EndOfFrame: ready = endOfFrame && Time.frameCount >= c.readyFrame; break;
					default: ready = false; break;
				}
				if (ready) Advance(c);
			}
			coroutines.RemoveAll(c => c.over);
		}

		internal static void Advance(Coroutine c)
		{
			if (c.over) return;
			if (c.owner.destroyed)
			{
				Stop(c);
				return;
			}
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (c.over) return;
			if (!more)
			{
				c.finished = true;
				c.owner.coroutines.Remove(c);
				Coroutine w = c.waiter;
				if (w != null && !w.over && w.wait == Coroutine.Wait.Child && w.child == c) Advance(w);
				return;
			}
			object y = c.routine.Current;
			c.child = null;
			c.waitable = null;
			c.wait = Coroutine.Wait.NextFrame;
			c.readyFrame = Time.frameCount + 1;
			if (y is WaitForSeconds)
			{
				c.wait = Coroutine.Wait.Seconds;
				c.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
			}
			else if (y is WaitForEndOfFrame)
			{
				c.wait = Coroutine.Wait.EndOfFrame;
				if (stepping && !inEndOfFrame) c.readyFrame = Time.frameCount;
			}
			else if (y is IEnumerator)
			{
				WaitChild(c, c.owner.StartCoroutine((IEnumerator)y));
			}
			else if (y is Coroutine)
			{
				WaitChild(c, (Coroutine)y);
			}
			else if (y is IWaitable)
			{
				c.wait = Coroutine.Wait.Waitable;
				c.waitable = (IWaitable)y;
			}
		}

		static void WaitChild(Coroutine c, Coroutine child)
		{
			if (child == null || child.over) return;
			c.wait = Coroutine.Wait.Child;
			c.child = child;
			child.waiter = c;
		}

		internal static void Stop(Coroutine c)
		{
			if (c.over) return;
			c.stopped = true;
			c.owner.coroutines.Remove(c);
		}
	}
}
