/*
 * Answers a service-mail deletion with the updated service-mail map at tag 1, plus the
 * ITokenizedResponse envelope of time, tokens, error text and offset time at tags 240 to 244.
 * ToLogString prints the envelope and the map through LoggingUtils.
 */
using ProtoBuf;

namespace SG2
{
	// サービスメール削除レスポンス
	[ProtoContract()]
	public sealed class ServiceMailRemoveResponse : ITokenizedResponse
	{
		public ServiceMailRemoveResponse()
        {
        }

		// サービスメール情報
		[ProtoMember(1, IsRequired = false)]
		public UserServiceMailDataMap serviceMails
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
			return string.Format("{0},serviceMails=<{1}>", LoggingUtils.ResponseToString(this), LoggingUtils.ObjectToString(serviceMails));
		}
	}
}
