using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    /// <summary>
    /// ユーザー同士のメールのデータ
    /// </summary>
    public partial interface IUserFriendMailData
    {
        /// <summary>
        /// 送信者のユーザーID
        /// </summary>
        string userId { get; }

        /// <summary>
        /// メッセージ
        /// </summary>
        string message { get; }

        /// <summary>
        /// ステータス更新日時
        /// </summary>
        uint sentAt { get; }

        /// <summary>
        /// ステータス
        /// </summary>
        uint status { get; }

        /// <summary>
        /// !マーク
        /// </summary>
        bool IsNew { get; }
    }
}
