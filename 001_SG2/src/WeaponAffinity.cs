/*
 * Three affinity levels; Equal is 0, the default value.
 */
namespace SG2
{
    public enum WeaponAffinity
    {
        Equal,
        Low,
        High,
    }
}
