/*
 * Defines both messages of a device-update exchange as protobuf contracts. The request carries
 * locale and device fields under tags 1 to 7, plus envelope fields such as time, the tokens,
 * platform and client under tags 240 to 247. The response returns one environment record plus its
 * own envelope under tags 240 to 244.
 */
using ProtoBuf;
using SG2;

namespace SG2 {
  [ProtoContract]
  public sealed class UserDeviceUpdateRequest : ITokenizedRequest {
    public UserDeviceUpdateRequest() {}

    #region Fields
#region [Serialized(No=001)] langCode
    [ProtoMember(1, IsRequired = false)]
    public string      langCode {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] countryCode
    [ProtoMember(2, IsRequired = false)]
    public string      countryCode {
      get;
      set;
    }
#endregion
#region [Serialized(No=003)] currencyCode
    [ProtoMember(3, IsRequired = false)]
    public string      currencyCode {
      get;
      set;
    }
#endregion
#region [Serialized(No=004)] deviceModel
    [ProtoMember(4, IsRequired = false)]
    public string      deviceModel {
      get;
      set;
    }
#endregion
#region [Serialized(No=005)] operatingSystem
    [ProtoMember(5, IsRequired = false)]
    public string      operatingSystem {
      get;
      set;
    }
#endregion
#region [Serialized(No=006)] pushToken
    [ProtoMember(6, IsRequired = false)]
    public string      pushToken {
      get;
      set;
    }
#endregion
#region [Serialized(No=007)] udId
    [ProtoMember(7, IsRequired = false)]
    public string      udId {
      get;
      set;
    }
#endregion
#region [Serialized(No=240)] time
    [ProtoMember(240, IsRequired = false)]
    public uint      time {
      get;
      set;
    }
#endregion
#region [Serialized(No=241)] ctoken
    [ProtoMember(241, IsRequired = false)]
    public string      ctoken {
      get;
      set;
    }
#endregion
#region [Serialized(No=242)] stoken
    [ProtoMember(242, IsRequired = false)]
    public string      stoken {
      get;
      set;
    }
#endregion
#region [Serialized(No=243)] platform
    [ProtoMember(243, IsRequired = false)]
    public uint      platform {
      get;
      set;
    }
#endregion
#region [Serialized(No=244)] client
    [ProtoMember(244, IsRequired = false)]
    public uint      client {
      get;
      set;
    }
#endregion
#region [Serialized(No=245)] rtoken
    /// <summary>
    /// The only 64-bit field in either envelope; the other numeric envelope fields are 32-bit.
    /// </summary>
    [ProtoMember(245, IsRequired = false)]
    public ulong      rtoken {
      get;
      set;
    }
#endregion
#region [Serialized(No=246)] rcount
    [ProtoMember(246, IsRequired = false)]
    public uint      rcount {
      get;
      set;
    }
#endregion
#region [Serialized(No=247)] otime
    [ProtoMember(247, IsRequired = false)]
    public uint      otime {
      get;
      set;
    }
#endregion
    #endregion

    #region Methods
    /// <summary>
    /// Starts with whatever LoggingUtils.RequestToString returns, then lists six device fields;
    /// udId is not among them.
    /// </summary>
    public string ToLogString() {
      return string.Format(
        "{0},langCode={1},countryCode={2},currencyCode={3},deviceModel={4},operatingSystem={5},pushToken={6}",
        LoggingUtils.RequestToString(this),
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

  /// <summary>
  /// Tag numbers are scoped to one message, so error at 243 here does not clash with platform at
  /// 243 in the request. The two envelopes share only tags 240 to 242 in meaning.
  /// </summary>
  [ProtoContract]
  public sealed class UserDeviceUpdateResponse : ITokenizedResponse {
    public UserDeviceUpdateResponse() {}

    #region Fields
#region [Serialized(No=001)] environment
    [ProtoMember(1, IsRequired = false)]
    public UserEnvironmentData      environment {
      get;
      set;
    }
#endregion
#region [Serialized(No=240)] time
    [ProtoMember(240, IsRequired = false)]
    public uint      time {
      get;
      set;
    }
#endregion
#region [Serialized(No=241)] ctoken
    [ProtoMember(241, IsRequired = false)]
    public string      ctoken {
      get;
      set;
    }
#endregion
#region [Serialized(No=242)] stoken
    [ProtoMember(242, IsRequired = false)]
    public string      stoken {
      get;
      set;
    }
#endregion
#region [Serialized(No=243)] error
    [ProtoMember(243, IsRequired = false)]
    public string      error {
      get;
      set;
    }
#endregion
#region [Serialized(No=244)] otime
    [ProtoMember(244, IsRequired = false)]
    public uint      otime {
      get;
      set;
    }
#endregion
    #endregion
    
    #region Methods
    /// <summary>
    /// Puts the environment's text, as rendered by LoggingUtils.ObjectToString, inside angle
    /// brackets after the common response text.
    /// </summary>
    public string ToLogString() {
      return string.Format(
        "{0},environment=<{1}>",
        LoggingUtils.ResponseToString(this),
        LoggingUtils.ObjectToString(environment)
      );
    }
    #endregion
  }
}
