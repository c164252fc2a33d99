/*
 * Read-only leader skill entry: an id, a uint skill type and three signed effect values.
 */
namespace SG2
{
    public interface IMasterCharacterLeaderSkillData
    {
        uint leaderSkillId { get; }
        uint skillType { get; }
        int effectValue1 { get; }
        int effectValue2 { get; }
        int effectValue3 { get; }
    }
}
