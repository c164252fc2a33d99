namespace SG2
{
	/// <summary>
	/// フレンドリクエストのデータ
	/// </summary>
	public partial interface IUserFriendRequestData
	{
        /// <summary>
        /// BE010 フレンドリクエストユーザープロフィール
        /// </summary>
        UserPublicProfileData profile { get; }

        /// <summary>
        /// BE011 リクエスト受信日時
        /// String UnixTime : リクエスト受信日時（フレンドになった日時とは異なる）
        /// </summary>
        uint time { get; }
    }
}
