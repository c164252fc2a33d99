/*
 * Quest participation outcome states; Invalid is 0, the default value.
 */
namespace SG2
{
    public enum UserCurrentQuestParticipationState
    {
        Invalid,
        Undecided,
        Won,
        Lost,
    }
}
