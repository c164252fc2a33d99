/*
 * Dialog actor reference; the usePosition and useId flags sit beside the position and id values
 * they are named for.
 */
namespace SG2
{
    public partial interface IMasterQuestDialogActorData
    {
        uint type { get; }
        bool usePosition { get; }
        uint position { get; }
        bool useId { get; }
        uint id { get; }
    }
}
