/*
 * Returns the result of a box expansion: updated profile, stones, tickets and dekaCoins, with the
 * ITokenizedResponse envelope of time, tokens, error text and offset time at tags 240 to 244.
 * ToLogString prints the envelope through LoggingUtils.ResponseToString and each of the four
 * objects through ObjectToString in angle brackets.
 */
using ProtoBuf;

namespace SG2
{
	// 箱サイズ変更レスポンス
	[ProtoContract()]
	public sealed class ShopExpandBoxResponse : ITokenizedResponse
	{
		/// <summary>
		/// Leaves every member at its default; protobuf-net sets only the tags present in the
		/// received data.
		/// </summary>
		public ShopExpandBoxResponse()
        {
        }

		// プロフィール
		[ProtoMember(1, IsRequired = false)]
		public UserProfileData profile
        {
            get;
            set;
        }

        // 鯉ストーン
        [ProtoMember(2, IsRequired = false)]
		public UserStoneData stones
        {
            get;
            set;
        }

        // チケット
        [ProtoMember(3, IsRequired = false)]
		public UserTicketData tickets
        {
            get;
            set;
        }

		// デカコイン
		[ProtoMember(4, IsRequired = false)]
		public UserDekaCoinData dekaCoins
		{
			get;
			set;
		}

		// タイム値
		[ProtoMember(240, IsRequired = false)]
		public uint time
        {
            get;
            set;
        }

        // チェックキイー
        [ProtoMember(241, IsRequired = false)]
		public string ctoken
        {
            get;
            set;
        }

        // 静的キイー
        [ProtoMember(242, IsRequired = false)]
		public string stoken
        {
            get;
            set;
        }

        // エラー
        [ProtoMember(243, IsRequired = false)]
        public string error
        {
            get;
            set;
        }

		// オフセットタイム値
		[ProtoMember(244, IsRequired = false)]
		public uint otime
		{
			get;
			set;
		}

		public string ToLogString()
        {
			return string.Format("{0},profile=<{1}>,stones=<{2}>,tickets=<{3}>,dekaCoins=<{4}>",
                LoggingUtils.ResponseToString(this),
                LoggingUtils.ObjectToString(profile),
                LoggingUtils.ObjectToString(stones),
                LoggingUtils.ObjectToString(tickets),
				LoggingUtils.ObjectToString(dekaCoins));
		}
	}
}
