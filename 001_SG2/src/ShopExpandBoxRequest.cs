/*
 * Asks the server to enlarge the player's character box. It sends the size increase, the stone
 * price paid, the expected character limit afterwards and the useTickets flag. Tags 240 to 247
 * carry the ITokenizedRequest envelope shared with the other requests here.
 */
using ProtoBuf;

namespace SG2
{
	// 箱サイズ変更リクエスト
	[ProtoContract()]
	public sealed class ShopExpandBoxRequest : ITokenizedRequest
	{
		public ShopExpandBoxRequest()
        {
        }

		// 箱サイズ増分
		[ProtoMember(1, IsRequired = false)]
		public uint boxExpandAdditionalSize
		{
			get;
			set;
		}

		// 支払い鯉ストーン
		[ProtoMember(2, IsRequired = false)]
		public uint boxExpandPrice
		{
			get;
			set;
		}

		// 購入後の上限値
		[ProtoMember(3, IsRequired = false)]
		public uint maxCharacters
        {
            get;
            set;
        }

		// デカコイン利用フラグ
		[ProtoMember(4, IsRequired = false)]
		public bool useTickets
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

        // 割り当てられたプラットフォーム値
        [ProtoMember(243, IsRequired = false)]
        public uint platform
        {
            get;
            set;
        }

        // 割り当てられたクライアント値
        [ProtoMember(244, IsRequired = false)]
        public uint client
        {
            get;
            set;
        }

        // 割り当てられたリクエストトークン
        [ProtoMember(245, IsRequired = false)]
        public ulong rtoken
        {
            get;
            set;
        }

        // 割り当てられたリクエストカウント
        [ProtoMember(246, IsRequired = false)]
        public uint rcount
        {
            get;
            set;
        }

		// オフセットタイム値
		[ProtoMember(247, IsRequired = false)]
		public uint otime
		{
			get;
			set;
		}

		public string ToLogString()
		{
			// Logs all four box fields after the envelope prefix. A 5-slot expansion costing 10 up
			// to a limit of 105 without tickets appends
			// boxExpandAdditionalSize=5,boxExpandPrice=10,maxCharacters=105,useTickets=False.
			return string.Format("{0},boxExpandAdditionalSize={1},boxExpandPrice={2},maxCharacters={3},useTickets={4}",
				LoggingUtils.RequestToString(this), boxExpandAdditionalSize, boxExpandPrice, maxCharacters, useTickets);
		}
	}
}
