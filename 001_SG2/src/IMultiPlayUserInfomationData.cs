namespace SG2
{
    /// <summary>
    /// マルチプレイ参加ユーザー情報
    /// </summary>
    public partial interface IMultiPlayUserInfomationData
    {
        /// <summary>
        /// パーティメンバーインデックス
        /// </summary>
        int partyMemberIndex { get; }

        /// <summary>
        /// ニックネーム
        /// </summary>
        string nickName { get; }
    }
}
