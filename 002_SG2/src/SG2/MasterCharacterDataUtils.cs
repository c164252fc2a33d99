namespace SG2
{
	public class MasterCharacterDataUtils
	{
		/// <summary>
		/// Side of a dialog actor (MasterQuestDialogActorData.type).
		/// </summary>
		public enum Type : uint
		{
			Ally = 1,	// 味方
			Foe = 2,	// 敵
		}
	}
}
