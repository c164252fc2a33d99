namespace SG2
{
    [ProtoBuf.ProtoContract]
    /// <summary>
    /// プレイユーザーのクエスト挑戦状況
    /// </summary>
    public partial interface IUserQuestParticipationData
    {
        /// <summary>
        /// クリアしたか
        /// </summary>
        bool isCleared { get; }
    }
}
