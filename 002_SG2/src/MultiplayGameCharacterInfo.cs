/// <summary>
/// Holds the data for one character of a multiplayer player.
/// </summary>
public class MultiplayGameCharacterInfo
{
	public int characterId;

	public string userCharacterId;

	public int level;

	public int skillLevel;

	public int luck;

	public bool useLeaderSkill;
}
