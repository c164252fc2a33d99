/*
 * Wraps a map of friend requests and an overflow value as a protobuf contract, logging both.
 */
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserFriendRequestListHeadData : ILoggableObject, IUserFriendRequestListHeadData {
    public UserFriendRequestListHeadData() {}

    #region Fields
#region [Serialized(No=001)] profiles
    [ProtoMember(1, IsRequired = false)]
    public UserFriendRequestDataMap      profiles {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] overflow
    // サーバから送られるリクエスト数を超えてしまっていれば、該当の数値にtrueが入る
    [ProtoMember(2, IsRequired = false)]
    public uint      overflow {
      get;
      set;
    }
#endregion
    #endregion

    #region Methods
    /// <summary>
    /// overflow is printed as its raw number, so the log shows 0 or another integer, not true or
    /// false.
    /// </summary>
    public string ToLogString() {
      return string.Format(
        "profiles=<{0}>,overflow={1}",
        LoggingUtils.ObjectToString(profiles),
        overflow
      );
    }
    #endregion
  }
}
