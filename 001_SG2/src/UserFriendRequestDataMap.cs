/*
 * A string-keyed map of UserFriendRequestData serialized as a protobuf contract, whose log line
 * reports only how many entries it holds.
 */
using System.Collections.Generic;
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserFriendRequestDataMap : Dictionary<string,UserFriendRequestData>, ILoggableObject, IUserFriendRequestDataMap {
    public UserFriendRequestDataMap() {}

    #region Fields
    //
    // Main dictionary delegation methods..
    // ドキュメント化されているようにDictionaryクラスを直接継承するべきではないが、delegationの手間を減らすために、
    // ここではDictionaryを直接継承しておくことにします。
    //
    #endregion

    #region Indexer
    public new UserFriendRequestData this[string key] {
      // Hides the base indexer so a missing key returns null; the hiding works only when the
      // static type is UserFriendRequestDataMap, not Dictionary. Null keys still throw.
      get {
        if (!(this as Dictionary<string,UserFriendRequestData>).ContainsKey(key)) {
          return null;
        }
        return (this as Dictionary<string,UserFriendRequestData>)[key];
      }
      set {
        (this as Dictionary<string,UserFriendRequestData>)[key] = value;
      }
    }
    #endregion

    #region Methods
    public string ToLogString() {
      return string.Format("count={0}", Count);
    }
    #endregion
  }
}
