/*
 * Pairs a map of friend mails with a map of public profiles, serialized under tags 1 and 2, and
 * logs both maps.
 */
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserFriendMailListData : ILoggableObject, IUserFriendMailListData {
    public UserFriendMailListData() {}

    #region Fields
#region [Serialized(No=001)] mails
    [ProtoMember(1, IsRequired = false)]
    public UserFriendMailDataMap      mails {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] profiles
    [ProtoMember(2, IsRequired = false)]
    public UserPublicProfileDataMap      profiles {
      get;
      set;
    }
#endregion
    #endregion
    #region Methods
    /// <summary>
    /// Each map is rendered through LoggingUtils.ObjectToString and wrapped in angle brackets.
    /// </summary>
    public string ToLogString() {
      return string.Format(
        "mails=<{0}>,profiles=<{1}>",
        LoggingUtils.ObjectToString(mails),
        LoggingUtils.ObjectToString(profiles)
      );
    }
    #endregion
  }
}
