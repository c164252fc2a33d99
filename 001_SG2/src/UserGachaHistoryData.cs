/*
 * Spin history for one gacha as a protobuf contract: first and last spin times and a step-up
 * count, all unsigned and 0 when absent.
 */
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserGachaHistoryData : ILoggableObject, IUserGachaHistoryData {
    public UserGachaHistoryData() {}

    #region Fields
#region [Serialized(No=001)] firstSpinAt
    [ProtoMember(1, IsRequired = false)]
    public uint      firstSpinAt {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] lastSpinAt
    [ProtoMember(2, IsRequired = false)]
    public uint      lastSpinAt {
      get;
      set;
    }
#endregion
#region [Serialized(No=003)] stepUpCount
    [ProtoMember(3, IsRequired = false)]
    public uint      stepUpCount {
      get;
      set;
    }
#endregion
    #endregion
    #region Methods
    /// <summary>
    /// Renders all three fields in declaration order, for example
    /// firstSpinAt=10,lastSpinAt=20,stepUpCount=2.
    /// </summary>
    public string ToLogString() {
      return string.Format(
        "firstSpinAt={0},lastSpinAt={1},stepUpCount={2}",
        firstSpinAt,
        lastSpinAt,
        stepUpCount
      );
    }
    #endregion
  }
}
