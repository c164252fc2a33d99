namespace SG2
{
	/// <summary>
	/// ユーザー登録情報
	/// </summary>
	public partial interface IUserRegistryData
	{
        /// <summary>
        /// BE020 ユーザーID
        /// </summary>
        string userId { get; }

        /// <summary>
        /// BE016 ユーザー登録用招待コード
        /// </summary>
        string inviteId { get; }

        /// <summary>
        /// BE017 ユーザー登録日時
        /// </summary>
        uint registeredAt { get; }

        /// <summary>
        /// Apple Store ID(appleIDで認証した場合のみセットする)
        /// </summary>
        string asId { get; }

        /// <summary>
        /// BE020 アクセストークン(appleIDで認証した場合のみセットする)
        /// </summary>
        string accessToken { get; }

        /// <summary>
        /// アクセストークン有効期限(appleIDで認証した場合のみセットする)
        /// 		unixTimeで受け取る
        /// 	</summary>
		uint accessTokenExpiresAt { get; }
	}
}
