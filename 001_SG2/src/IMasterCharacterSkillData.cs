/*
 * Read-only skill entry: an id, a type, three signed effect values, the turns required and a
 * maximum level.
 */
namespace SG2
{
    public interface IMasterCharacterSkillData
    {
        uint characterSkillId { get; }
        uint skillType { get; }
        int effectValue1 { get; }
        int effectValue2 { get; }
        int effectValue3 { get; }
        uint turnsRequired { get; }
        uint maxLevel { get; }
    }
}
