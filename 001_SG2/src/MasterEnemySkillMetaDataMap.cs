/*
 * Looks up enemy skill meta-data by uint key and is serialized with protobuf-net; reading a key
 * that is not present gives null rather than throwing.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	// ==============================================
	// Enemy skill meta-data
	// 敵スキル メタデータ
	// ==============================================
	[ProtoContract]
	public sealed class MasterEnemySkillMetaDataMap : Dictionary<uint, MasterEnemySkillMetaData>, IMasterEnemySkillMetaDataMap
	{
		/// <summary>
		/// This hides Dictionary's indexer only for code that holds the map as this type; code that
		/// holds it as a Dictionary still gets the base indexer, which throws KeyNotFoundException.
		/// The setter adds a new key or replaces the existing value.
		/// </summary>
		public new MasterEnemySkillMetaData this[uint index] {
			get {
				return (ContainsKey(index) ? base[index] : null);
			}
			set {
				base[index] = value;
			}
		}
	}
}
