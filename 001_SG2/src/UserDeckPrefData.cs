/*
 * Stores two sorter indexes and one flag as a protobuf contract; fields absent from the data keep
 * their defaults of 0 and false.
 */
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserDeckPrefData : IUserDeckPrefData {
    public UserDeckPrefData() {}

#region Fields
#region [Serialized(No=001)] sorterIndex
    [ProtoMember(1, IsRequired = false)]
    public int      sorterIndex {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] isSaveDeckPosition
    [ProtoMember(2, IsRequired = false)]
    public bool      isSaveDeckPosition {
      get;
      set;
    }
#endregion
#region [Serialized(No=003)] collectionSorterIndex
    [ProtoMember(3, IsRequired = false)]
    public int      collectionSorterIndex {
      get;
      set;
    }
#endregion
    #endregion
  }
}
