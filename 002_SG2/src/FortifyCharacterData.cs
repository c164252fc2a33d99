/*
 * Holds a character's level, experience, skill level, favorite flag, creation time and luck as
 * plain settable properties. It also has four public delegate fields for actions before and after
 * a level-up or skill-level-up.
 */
using UnityEngine;

public class FortifyCharacterData : SG2.IUserCharacterData
{
	#region Member variables

	public delegate void OnLevelUpAction();
	public delegate void OnSkillLevelUpAction();
	public delegate void OnDidLevelUpAction();
	public delegate void OnDidSkillLevelUpAction();

	public OnLevelUpAction onLevelUpAction;
	public OnSkillLevelUpAction onSkillLevelUpAction;
	public OnDidLevelUpAction onDidLevelUpAction;
	public OnDidSkillLevelUpAction onDidSkillLevelUpAction;

	#endregion


	#region Accessor

	public uint characterId { get; set; }

	public uint level { get; set; }

	public uint experiencePoints { get; set; }

	public uint skillLevel { get; set; }

	public bool isFavorite { get; set; }

	public uint createdAt { get; set; }

	public uint luck { get; set; }

	#endregion
}
