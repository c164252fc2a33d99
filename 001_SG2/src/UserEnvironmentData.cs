/*
 * Describes a client's platform, locale and device as a protobuf contract, with value equality
 * over most of its fields and a one-line log rendering.
 */
using System;
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserEnvironmentData : ILoggableObject, IUserEnvironmentData {
    public UserEnvironmentData() {}

#region Fields
#region [Serialized(No=001)] platform
    [ProtoMember(1, IsRequired = false)]
    public uint      platform {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] client
    [ProtoMember(2, IsRequired = false)]
    public uint      client {
      get;
      set;
    }
#endregion
#region [Serialized(No=003)] langCode
    [ProtoMember(3, IsRequired = false)]
    public string      langCode {
      get;
      set;
    }
#endregion
#region [Serialized(No=004)] countryCode
    [ProtoMember(4, IsRequired = false)]
    public string      countryCode {
      get;
      set;
    }
#endregion
#region [Serialized(No=005)] currencyCode
    [ProtoMember(5, IsRequired = false)]
    public string      currencyCode {
      get;
      set;
    }
#endregion
#region [Serialized(No=006)] deviceModel
    [ProtoMember(6, IsRequired = false)]
    public string      deviceModel {
      get;
      set;
    }
#endregion
#region [Serialized(No=007)] operatingSystem
    [ProtoMember(7, IsRequired = false)]
    public string      operatingSystem {
      get;
      set;
    }
#endregion
#region [Serialized(No=008)] pushToken
    // [samurai/Ameba10] updateDevice で情報を更新する
    [ProtoMember(8, IsRequired = false)]
    public string      pushToken {
      get;
      set;
    }
#endregion
#region [Serialized(No=009)] udId
    // [samurai/Ameba10] updateDevice で情報を更新する
    [ProtoMember(9, IsRequired = false)]
    public string      udId {
      get;
      set;
    }
#endregion
    #endregion

    #region Methods
    /// <summary>
    /// Equal when the other object is a UserEnvironmentData with the same platform and client and
    /// the same six strings, langCode through pushToken; udId is ignored. The strings go through
    /// StringCompare, so a null field equals an empty one. Any other type, or null, gives false.
    /// </summary>
    public override bool Equals(object obj) {
      UserEnvironmentData data = obj as UserEnvironmentData;
      if (data == null) {
        return false;
      }
      return (
        this.platform == data.platform &&
        this.client == data.client &&
        this.StringCompare(this.langCode, data.langCode) == 0 &&
        this.StringCompare(this.countryCode, data.countryCode) == 0 &&
        this.StringCompare(this.currencyCode, data.currencyCode) == 0 &&
        this.StringCompare(this.deviceModel, data.deviceModel) == 0 &&
        this.StringCompare(this.operatingSystem, data.operatingSystem) == 0 &&
        this.StringCompare(this.pushToken, data.pushToken) == 0
        );
    }

    public override int GetHashCode() {
      return base.GetHashCode();
    }

    /// <summary>
    /// Maps null to the empty string before comparing. String.Compare in this form is
    /// culture-sensitive, so the outcome follows the current culture's rules.
    /// </summary>
    private int StringCompare(string a, string b) {
      return String.Compare(a ?? String.Empty, b ?? String.Empty);
    }

    /// <summary>
    /// Lists the same eight fields that Equals compares; udId is left out of the log line.
    /// </summary>
    public string ToLogString() {
      return string.Format(
        "platform={0},client={1},langCode={2},countryCode={3},currencyCode={4},deviceModel={5},operatingSystem={6},pushToken={7}",
        platform,
        client,
        langCode,
        countryCode,
        currencyCode,
        deviceModel,
        operatingSystem,
        pushToken
      );
    }
    #endregion
  }
}
