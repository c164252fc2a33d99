// Stand-in for the Unity engine: Resources. No asset is built in; Load finds only what the player or a test registered
// (Engine.RegisterResource), and returns null for anything else, as Unity does for a missing resource.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

		internal static void Register(string path, Object asset) { registered[path] = asset; }
		internal static void Reset() { registered.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (path != null && registered.TryGetValue(path, out asset) && asset && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			return null;
		}

		public static T LoadAssetAtPath<T>(string assetPath) where T : Object { return Load(assetPath, typeof(T)) as T; }

		public static void UnloadAsset(Object assetToUnload) { }
	}
}
