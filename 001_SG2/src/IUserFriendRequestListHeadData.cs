namespace SG2
{
	/// <summary>
	/// フレンドリクエストリストのデータの先頭
	/// </summary>
	public partial interface IUserFriendRequestListHeadData
	{
        /// <summary>
        /// フレンド申請。userIdをキーにしている。
        /// </summary>
        UserFriendRequestDataMap profiles { get; }

        /// <summary> 
        /// フレンドリクエスト超過されたかどうか
        /// </summary>
        uint overflow { get; }
	}
}
