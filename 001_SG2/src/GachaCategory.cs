/*
 * Names three gacha categories with the fixed values 0, 1 and 2.
 */
namespace SG2
{
    public enum GachaCategory
    {
        normalGacha = 0,
        rareGacha = 1,
        stepupGacha = 2,
    }
}
