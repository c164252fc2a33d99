/*
 * Response counterpart of ITokenizedRequest: it shares time, ctoken, stoken and otime and adds an
 * error string.
 */
namespace SG2
{
	public partial interface ITokenizedResponse
	{
        /// <summary>
        /// 4byte UnixTime：サーバー側から送られた時刻に、端末側で経過時間を足した時刻。
        /// </summary>
        uint time { get; set; }
        string ctoken { get; set; }
        string stoken { get; set; }
        string error { get; set; }
        uint otime { get; set; }
        string ToLogString();
    }
}
