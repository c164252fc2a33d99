/*
 * Request envelope fields: time, the ctoken and stoken strings, platform and client codes, rtoken,
 * rcount and otime, with ToLogString for logging.
 */
namespace SG2
{
	public partial interface ITokenizedRequest
	{
        /// <summary>
        /// 4byte UnixTime：サーバー側から送られた時刻に、端末側で経過時間を足した時刻。
        /// </summary>
        uint time { get; set; }
        string ctoken { get; set; }
        string stoken { get; set; }
        uint platform { get; set; }
        uint client { get; set; }
        /// <summary>
        /// rtoken is the only ulong here; the other numeric members are uint.
        /// </summary>
        ulong rtoken { get; set; }
        uint rcount { get; set; }
        uint otime { get; set; }
        string ToLogString();
    }
}
