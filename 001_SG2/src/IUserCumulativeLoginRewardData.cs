using System.Collections.Generic;

namespace SG2
{
	/// <summary>
	/// 累積ログイン報酬データ
	/// </summary>
	public partial interface IUserCumulativeLoginRewardData
	{
        /// <summary>
        /// 現在の累計ログイン回数
        /// </summary>
        uint loginCumulativeCount { get; }

        /// <summary>
        /// 現在ログイン回数反映フラグ : 累積ログイン回数を今回のログインを含めた形で更新したか。
        /// </summary>
        bool countUpdated { get; }

        /// <summary>
        /// メールデータID配列
        /// </summary>
        List<string> uniqueMailIds { get; }

        /// <summary>
        /// リワードデータマップ : リワードデータは、以下を送る。
        ///     クリアボーナスなどが存在するダンジョン
        ///     クリアボーナスなどが存在するクエスト（非公開ダンジョンも含む）
        ///     JSON Text : BE200 リワードデータ配列
        /// </summary>
        UserRewardDataMap rewards { get; }
    }
}
