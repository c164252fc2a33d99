/*
 * Holds mails and the related public profiles as two separate maps, not as one combined entry.
 */
using ProtoBuf;

namespace SG2
{
    /// <summary>
    /// ユーザー同士のメールのリストと、紐づくユーザーのプロフィールのデータ
    /// userIdをキーにしている
    /// </summary>
    public partial interface IUserFriendMailListData
    {
        UserFriendMailDataMap mails { get; }
        UserPublicProfileDataMap profiles { get; }
    }
}
