using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public partial interface IUserGachaHistoryData
    {
        /// <summary>
        /// 初めてガチャを引いた時刻
        /// </summary>
        uint firstSpinAt { get; }

        /// <summary>
        /// 最後にガチャを引いた時刻
        /// </summary>
        uint lastSpinAt { get; }

        /// <summary>
        /// ステップアップ回数
        /// </summary>
        uint stepUpCount { get; }
    }
}
