/*
 * Holds two unsigned counts, amount and provision, as a protobuf contract and renders both in one
 * log line such as amount=3,provision=0.
 */
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserDekaCoinData : ILoggableObject, IUserDekaCoinData {
    public UserDekaCoinData() {}

    #region Fields
#region [Serialized(No=001)] amount
    [ProtoMember(1, IsRequired = false)]
    public uint      amount {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] provision
    [ProtoMember(2, IsRequired = false)]
    public uint      provision {
      get;
      set;
    }
#endregion
    #endregion

    #region Methods
    public string ToLogString() {
      return string.Format(
        "amount={0},provision={1}",
        amount,
        provision
      );
    }
    #endregion
  }
}
