/*
 * A string-keyed map of UserFriendMailData serialized as a protobuf contract, logging only its
 * entry count.
 */
using System.Collections.Generic;
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserFriendMailDataMap : Dictionary<string,UserFriendMailData>, ILoggableObject, IUserFriendMailDataMap {
    public UserFriendMailDataMap() {}

    #region Fields
    //
    // Main dictionary delegation methods..
    // ドキュメント化されているようにDictionaryクラスを直接継承するべきではないが、delegationの手間を減らすために、
    // ここではDictionaryを直接継承しておくことにします。
    //
    #endregion

    #region Indexer
    public new UserFriendMailData this[string key] {
      // A missing key yields null instead of KeyNotFoundException, but only through a
      // UserFriendMailDataMap reference; a base-typed reference uses the throwing base indexer. A
      // null key still throws.
      get {
        if (!(this as Dictionary<string,UserFriendMailData>).ContainsKey(key)) {
          return null;
        }
        return (this as Dictionary<string,UserFriendMailData>)[key];
      }
      set {
        (this as Dictionary<string,UserFriendMailData>)[key] = value;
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
