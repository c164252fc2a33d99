/*
 * One friend request as a protobuf contract: the requester's public profile and a time value, both
 * optional in serialized form.
 */
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserFriendRequestData : IUserFriendRequestData {
    public UserFriendRequestData() {}

    #region Fields
#region [Serialized(No=001)] profile
    [ProtoMember(1, IsRequired = false)]
    public UserPublicProfileData      profile {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] time
    [ProtoMember(2, IsRequired = false)]
    public uint      time {
      get;
      set;
    }
#endregion
    #endregion
  }
}
