/*
 * Groups read-only sound, notification and user deck preference sections.
 */
namespace SG2
{
    public interface IGeneralPrefData
    {
        SoundPrefData sound { get; }

        NotificationPrefData notification { get; }

        UserDeckPrefData userDeck { get; }
    }
}
