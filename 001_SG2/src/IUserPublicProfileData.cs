namespace SG2
{
	/// <summary>
	/// ユーザーのプロフィールのデータ
	///     ユーザーのパーティー編成時のリーダー
	/// </summary>
	public partial interface IUserPublicProfileData
	{
        /// <summary>
        /// ニックネーム
        /// </summary>
        string nickName { get; }

        /// <summary>
        /// ランク
        /// </summary>
        uint rank { get; }

        /// <summary>
        /// 経験値
        /// </summary>
        uint experiencePoints { get; }

        /// <summary>
        /// 最終アクセス
        /// </summary>
        uint lastAccessAt { get; }

        /// <summary>
        /// リーダーキャラのデータ
        /// </summary>
        UserPublicLeaderData leader { get; }

        /// <summary>
        /// 有効なユーザーを指しているか
        /// </summary>
        bool IsValid { get; }
    }
}
