namespace SG2
{
    /// <summary>
    /// 通知設定
    /// </summary>
    public partial interface INotificationPrefData
    {
        /// <summary>
        /// スタミナ回復通知の有効化フラグ
        /// </summary>
        bool isStaminaRecovery { get; }

        /// <summary>
        /// 累積ログイン通知の有効化フラグ
        /// </summary>
        bool isCumulativeLogin { get; }

        /// <summary>
        /// バージョン
        /// </summary>
        uint version { get; }
    }
}
