/*
 * Carries a multiplayer quest-win report from client to server: the dungeon, quest and room, the
 * achievement IDs earned, a player category and a submit token. Tags 240 to 247 hold the time,
 * check and static tokens, platform, client, request token, request count and offset time that
 * make up the ITokenizedRequest envelope shared with the other requests here. ToLogString prints
 * that envelope through LoggingUtils.RequestToString and then the quest fields.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SG2
{
	// クエスト勝利リクエスト
	[ProtoContract()]
	public sealed class MultiPlayQuestWinRequest : IQuestWinRequest, ITokenizedRequest
	{
		public MultiPlayQuestWinRequest()
        {
        }

		// ダンジョンID
		[ProtoMember(1, IsRequired = false)]
		public uint dungeonId
		{
			get;
			set;
		}

        // クエストID
        [ProtoMember(2, IsRequired = false)]
		public uint questId
		{
			get;
			set;
		}

		// ルームID
		[ProtoMember(3, IsRequired = false)]
		public string roomId
        {
            get;
            set;
        }

        // アチーブメント
        [ProtoMember(4, IsRequired = false)]
		public List<uint> achievements
        {
            get;
            set;
        }

		// プレイヤーカテゴリ
		[ProtoMember(5, IsRequired = false)]
		public string playerCategory
		{
			get;
			set;
		}

		// サブミットトークン
		[ProtoMember(6, IsRequired = false)]
		public uint submitToken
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
			// Joins the achievement IDs with a comma before every ID except the first, so
			// achievements [3, 7] give "3,7". A null or empty list leaves the text empty, which is
			// logged as achievements=<>.
			StringBuilder s = new StringBuilder();
			if (achievements != null)
            {
				foreach (uint n in achievements)
                {
                    if (s.Length > 0)
                    {
                        s.Append(",");
                    }
					s.Append(n);
                }
            }

			// playerCategory and submitToken are not part of this line.
			return string.Format("{0},dungeonId={1},questId={2},roomId={3},achievements=<{4}>",
				LoggingUtils.RequestToString(this), dungeonId, questId, roomId, s);
		}
	}
}
