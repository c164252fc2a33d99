/*
 * Dictionary from string keys to bool flags, declared as a protobuf contract, whose own indexer
 * reads a missing key as false instead of throwing.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserCharactersFavoriteDataMap
	: Dictionary<string, bool>, ILoggableObject, IUserCharactersFavoriteDataMap
{
	public UserCharactersFavoriteDataMap () {
	}

	/// <summary>
	/// The hiding works only when the map is typed as this class; read through a Dictionary
	/// reference, a missing key still throws KeyNotFoundException.
	/// </summary>
	public new bool this[string key] {
		get {
			if (!ContainsKey(key)) {
				return false;
			}
			return base[key];
		}
		set {
			base[key] = value;
		}
	}

	public string ToLogString () {
		return string.Format("count={0}", Count);
	}
}
}
