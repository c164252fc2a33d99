/*
 * A friend mail as a protobuf contract: sender id, message text, a send time and a numeric status,
 * all optional in serialized form.
 */
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserFriendMailData : IUserFriendMailData {
    public UserFriendMailData() {}

    #region Fields
#region [Serialized(No=001)] userId
    [ProtoMember(1, IsRequired = false)]
    public string      userId {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] message
    [ProtoMember(2, IsRequired = false)]
    public string      message {
      get;
      set;
    }
#endregion
#region [Serialized(No=003)] sentAt
    [ProtoMember(3, IsRequired = false)]
    public uint      sentAt {
      get;
      set;
    }
#endregion
#region [Serialized(No=004)] status
    [ProtoMember(4, IsRequired = false)]
    public uint      status {
      get;
      set;
    }
#endregion
    #endregion

    #region Properties
    /// <summary>
    /// Only status 1 counts as new; 0 and every other value count as not new.
    /// </summary>
    public bool IsNew {
      get {
        return (this.status == 1) ? true : false;
      }
    }
    #endregion
  }
}
