/*
 * Holds battle dialog groups per uint key and is the type of MasterQuestData.dialog; a key that is
 * not present reads as null through this indexer.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestBattleDialogDataMap : Dictionary<uint, MasterQuestBattleDialogData>, IMasterQuestBattleDialogDataMap
	{
		public new MasterQuestBattleDialogData this[uint index] {
			get {
				return (ContainsKey(index) ? base[index] : null);
			}
			set {
				base[index] = value;
			}
		}
	}
}
