/*
 * Defines two ability kinds as string constants for shared comparison.
 */
namespace Ability {
    public class AbilityType {
        public const string FootWork = "footwork";
        public const string MineSweeper = "mine_sweeper";
    }
}
