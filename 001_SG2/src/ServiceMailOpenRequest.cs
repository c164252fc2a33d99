/*
 * Asks the server to open the service mail named by uniqueMailId. Tags 240 to 247 carry the same
 * time, token, platform, client, request-count and offset-time envelope as the other
 * ITokenizedRequest types here. ToLogString logs that envelope through
 * LoggingUtils.RequestToString, followed by the mail ID.
 */
using ProtoBuf;

namespace SG2
{
	// サービスメール開封リクエスト
	[ProtoContract()]
	public sealed class ServiceMailOpenRequest : ITokenizedRequest
	{
		public ServiceMailOpenRequest()
        {
		}

		// 一意なメールID
		[ProtoMember(1, IsRequired = false)]
		public string uniqueMailId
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
			return string.Format("{0},uniqueMailId={1}", LoggingUtils.RequestToString(this), uniqueMailId);
		}
	}
}
