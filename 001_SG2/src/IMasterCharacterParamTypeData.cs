/*
 * Read-only parameter type entry that exposes a single uint degree.
 */
namespace SG2
{
    public interface IMasterCharacterParamTypeData
    {
        uint degree { get; }
    }
}
