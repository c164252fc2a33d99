using System.Collections.Generic;

namespace SG2
{
	public partial interface IUserContLoginRewardData
	{
        /// <summary>
        /// BE262 現在ログイン回数
        /// </summary>
        uint loginRepeatCount { get; }

        /// <summary>
        /// BE263 現在ログイン回数反映フラグ : 現在ログイン回数を今回のログインを含めた形で更新したか。
        /// </summary>
        bool countUpdated { get; }

        /// <summary>
        /// BE264 メールデータID配列
        /// </summary>
        List<string> uniqueMailIds { get; }

        /// <summary>
        /// BE265 リワードデータマップ : リワードデータは、以下を送る。
        ///     クリアボーナスなどが存在するダンジョン
        ///     クリアボーナスなどが存在するクエスト（非公開ダンジョンも含む）
        ///     JSON Text : BE200 リワードデータ配列
        /// </summary>
        UserRewardDataMap rewards { get; }
	}
}
