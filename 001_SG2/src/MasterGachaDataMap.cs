/*
 * Keys general gacha entries by uint id for protobuf-net; reading a missing id through this type
 * gives null instead of throwing, and assigning adds or replaces.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	// =======================================
	// General gacha key value mapping
	// 共通用のガチャ情報用キー・バリューマッピング
	// =======================================
	[ProtoContract]
	public sealed class MasterGachaDataMap : Dictionary<uint, MasterGachaData>, IMasterGachaDataMap
	{
		public new MasterGachaData this[uint index] {
			get {
				return (ContainsKey(index) ? base[index] : null);
			}
			set {
				base[index] = value;
			}
		}
	}
}
