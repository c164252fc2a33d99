// Stand-in for the Unity engine: AssetBundle, a plain container of named objects. A bundle made from bytes holds
// what the player or a test registered for those same bytes (Engine.RegisterAssetBundle), else nothing.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		static readonly Dictionary<string, KeyValuePair<Object, Object[]>> registered = new Dictionary<string, KeyValuePair<Object, Object[]>>();

		Object m_mainAsset;
		readonly List<Object> assets = new List<Object>();

		static string Key(byte[] bytes) { return Convert.ToBase64String(SHA256.HashData(bytes)); }

		internal static void Register(byte[] bytes, Object mainAsset, Object[] assets)
		{
			registered[Key(bytes)] = new KeyValuePair<Object, Object[]>(mainAsset, assets ?? new Object[0]);
		}

		internal static void Reset() { registered.Clear(); }

		/// <summary>
		/// The request is done at once, and bytes that were never registered give an empty bundle;
		/// Unity loads over later frames and gives a null bundle for bytes that are not a bundle.
		/// </summary>
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			var bundle = new AssetBundle();
			KeyValuePair<Object, Object[]> content;
			if (binary != null && registered.TryGetValue(Key(binary), out content))
			{
				bundle.m_mainAsset = content.Key;
				bundle.assets.AddRange(content.Value);
			}
			var request = new AssetBundleCreateRequest();
			request.assetBundle = binary != null ? bundle : null;
			request.isDone = true;
			return request;
		}

		public Object mainAsset { get { return m_mainAsset; } }

		public Object Load(string name) { return Load(name, typeof(Object)); }

		public Object Load(string name, Type type)
		{
			foreach (Object o in assets)
				if (o && o.name == name && (type == null || type.IsInstanceOfType(o))) return o;
			return null;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			var request = new AssetBundleRequest();
			request.asset = Load(name, type);
			request.isDone = true;
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			m_mainAsset = null;
			assets.Clear();
			destroyed = true;
		}
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
