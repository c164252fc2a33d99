using System.Collections.Generic;

namespace SG2
{
    public partial interface IMasterGachaData
    {
        /// <summary>
        /// ガチャ名
        /// </summary>
        TranslatedString name { get; }

        /// <summary>
        /// 順序
        /// </summary>
        uint number { get; }

        /// <summary>
        /// 利用通貨種別
        /// </summary>
        uint type { get; }

        /// <summary>
        /// 価格(type=0:有料ストーン[stone]、1:ゲーム内通貨[coin])
        /// </summary>
        uint price { get; }

        /// <summary>
        /// 無料で10連を引けるか	※有料ガチャのみ実装
        /// </summary>
        bool isFirstFree { get; }

        /// <summary>
        /// 開始日時(UnixTime)
        /// </summary>
        uint startDate { get; }

        /// <summary>
        /// 終了日時(UnixTime)
        /// </summary>
        uint endDate { get; }

        /// <summary>
        /// 抽選対象のキャラ一覧
        /// </summary>
        List<MasterGachaCharacterData> characters { get; }

        /// <summary>
        /// バナー画像下部の高さ
        /// </summary>
        uint bannerHeight { get; }

        /// <summary>
        /// バナー画像リソースID
        /// </summary>
        uint resourceId { get; }

        /// <summary>
        /// 抽選チケットの必要数
        /// </summary>
        uint tickets { get; }

        /// <summary>
        /// 無料ボーナスの上限
        /// </summary>
        uint maxSpinTimeFreeBonus { get; }

        /// <summary>
        /// 連続回数上限
        /// </summary>
        uint maxSpinTimes { get; }

        /// <summary>
        /// 追加購入のステップアップ料（0始まり）
        /// </summary>
        uint[] stepUpPrices { get; }

        /// <summary>
        /// このガチャがプレミアムガチャである
        /// </summary>
        bool IsPremiumGacha { get; }

        /// <summary>
        /// このガチャが友情ガチャである
        /// </summary>
        bool IsFriendGacha { get; }

        /// <summary>
        /// このガチャが追加購入ガチャである
        /// </summary>
        bool IsStepUpGacha { get; }

        /// <summary>
        /// 開催スケジュールテーブル
        /// </summary>
        MasterGachaScheduleData[] scheduleData { get; }

        /// <summary>
        /// 開催スケジュールテーブル（週間）
        /// </summary>
        MasterGachaWeeklyScheduleData[] weeklyScheduleData { get; }

        /// <summary>
        /// ピックアップ対象キャラクター（キャラクターIDがキーのマップ）
        /// </summary>
        MasterPickupGachaCharacterDataMap[] pickupCharacters { get; }

        /// <summary>
        /// ガチャタイプ　イベントガチャの判別に使用　
        /// </summary>
        string gachaCategory { get; }

        /// <summary>
        ///  ステップアップガチャ情報_指定ごとの引数の判定
        /// </summary>
        MasterStepupInfoData stepupInfo { get; }
    }
}
