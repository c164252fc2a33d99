/*
 * Holds the player's on/off choices for stamina-recovery and login-bonus notifications as
 * protobuf-net tags 1 and 2, with a data version at tag 240.
 */
using ProtoBuf;

namespace SG2
{
	// 通知設定データ
	[ProtoContract()]
	public sealed class NotificationPrefData : INotificationPrefData
	{
		// データバージョン
		public static uint VERSION = 1;

		/// <summary>
		/// Does not set version, which stays 0 rather than VERSION until assigned.
		/// </summary>
		public NotificationPrefData()
        {
        }

		// スタミナ回復通知
		[ProtoMember(1, IsRequired = false)]
		public bool isStaminaRecovery
		{
			get;
			set;
		}

		// 継続ログインボーナス通知
		[ProtoMember(2, IsRequired = false)]
		public bool isCumulativeLogin
		{
			get;
			set;
		}

		// バージョン
		[ProtoMember(240, IsRequired = false)]
		public uint version
		{
			get;
			set;
		}
	}
}
