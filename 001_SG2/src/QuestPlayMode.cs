/*
 * Two play modes, with Solo as the zero default value.
 */
namespace SG2
{
    public enum QuestPlayMode
    {
        /// プレイヤーソロプレイ
        Solo = 0,

        /// 複数人プレイ(マルチプレイ)
        Multiplay = 1,
    }
}
