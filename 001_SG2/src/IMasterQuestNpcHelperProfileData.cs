namespace SG2
{
	public partial interface IMasterQuestNpcHelperProfileData
	{
        /// <summary>
        /// 助っ人キャラのニックネーム
        /// </summary>
        TranslatedString nickName { get; }

        /// <summary>
        /// 助っ人キャラのランク
        /// </summary>
        uint rank { get; }

        /// <summary>
        ///  助っ人キャラのリーダーデータ
        /// </summary>
        UserPublicLeaderData leader { get; }
    }
}
