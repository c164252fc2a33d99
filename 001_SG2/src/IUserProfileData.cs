namespace SG2
{
    /// <summary>
    /// プロフィール
    /// </summary>
    public partial interface IUserProfileData
    {
        /// <summary>
        /// BE200 ユーザーステータス
        /// </summary>
        uint status { get; }

        /// <summary>
        /// BE201 ニックネーム
        /// </summary>
        string nickName { get; }

        /// <summary>
        /// BE202 冒険者レベル(ランク)
        /// </summary>
        uint rank { get; }

        /// <summary>
        /// BE203 冒険者経験値
        /// </summary>
        uint experiencePoints { get; }

        /// <summary>
        /// BE204 所持可能キャラクター数の現在上限
        /// </summary>
        uint maxCharacters { get; }

        /// <summary>
        /// BE205 最終アクセス日時
        /// </summary>
        uint lastAccessAt { get; }

        /// <summary>
        /// BE206 デカIDカード情報
        /// </summary>
        string dekaId { get; }
    }
}
