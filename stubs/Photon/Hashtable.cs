// Stand-in for Photon (ExitGames.Client.Photon): Hashtable, the property table; a missing key reads as null.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get
			{
				object value;
				return TryGetValue(key, out value) ? value : null;
			}
			set { base[key] = value; }
		}

		internal Hashtable Copy()
		{
			var copy = new Hashtable();
			foreach (KeyValuePair<object, object> pair in this) copy.Add(pair.Key, pair.Value);
			return copy;
		}

		// Sets each key of changes here; a null value removes the key.
		internal void Merge(Hashtable changes)
		{
			foreach (KeyValuePair<object, object> pair in changes)
			{
				if (pair.Value == null) Remove(pair.Key);
				else this[pair.Key] = pair.Value;
			}
		}
	}
}
