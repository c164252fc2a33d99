/*
 * A string-keyed map of UserCharacterData serialized as a protobuf contract, whose log line shows
 * only its entry count.
 */
using System.Collections.Generic;
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserDeckData : Dictionary<string,UserCharacterData>, ILoggableObject, IUserDeckData {
    public UserDeckData() {}

#region Fields
    //
    // Main dictionary delegation methods..
    // ドキュメント化されているようにDictionaryクラスを直接継承するべきではないが、delegationの手間を減らすために、
    // ここではDictionaryを直接継承しておくことにします。
    //
#endregion

#region Indexer
    public new UserCharacterData this[string key] {
      // Returns null for an absent key instead of throwing, but only through a UserDeckData
      // reference; a Dictionary-typed reference reaches the base indexer, which throws. A null key
      // still throws.
      get {
        if (!(this as Dictionary<string,UserCharacterData>).ContainsKey(key)) {
          return null;
        }
        return (this as Dictionary<string,UserCharacterData>)[key];
      }
      set {
        (this as Dictionary<string,UserCharacterData>)[key] = value;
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
