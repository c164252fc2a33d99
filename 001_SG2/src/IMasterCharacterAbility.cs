/*
 * Read-only character ability entry: abilityId, seq, caption and description.
 */
namespace SG2
{
    public interface IMasterCharacterAbility
    {
        string abilityId { get; }
        uint seq { get; }
        string caption { get; }
        string description { get; }
    }
}
