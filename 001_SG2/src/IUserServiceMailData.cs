/*
 * Service mail: a translated message, one reward, send time, status and an IsNew flag.
 */
namespace SG2
{
    public partial interface IUserServiceMailData
    {
        TranslatedString message { get; }

        UserRewardData reward { get; }

        uint sentAt { get; }

        uint status { get; }

        /// サーバーから取得したメールデータと処理対象メールの紐付けが出来ているか確認する
        bool IsValid { get; }

        bool IsNew { get; }
    }
}
