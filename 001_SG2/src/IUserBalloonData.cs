namespace SG2
{
    public partial interface IUserBalloonData
    {
        /// <summary>
        /// バルーンID
        /// </summary>
        uint balloonId { get; }

        /// <summary>
        /// 表示中フラグ
        /// </summary>
        bool display { get; }
    }
}
