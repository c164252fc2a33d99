/*
 * Holds one multiplayer error: a numeric code, the Photon disconnect cause and a message key. A
 * code of 0 means no error, which is what the parameterless constructor sets.
 */
using UnityEngine;

public class RealTimeNetworkErrorInfo {
	private int errorCode;
	private DisconnectCause cause;
	private string showMessageKey;

	public RealTimeNetworkErrorInfo(int error_code, DisconnectCause error_cause, string message_key) {
		errorCode		= error_code;
		cause			= error_cause;
		showMessageKey 	= message_key;
	}
	/// <summary>
	/// Leaves cause at the enum's default value, as used for room failures.
	/// </summary>
	public RealTimeNetworkErrorInfo(int error_code, string message_key) {
		errorCode		= error_code;
		showMessageKey 	= message_key;
	}

	public RealTimeNetworkErrorInfo() {
		errorCode		= 0;
	}
	
	/// <summary>
	/// Only the code is writable, so a holder can be reset to 0 in place.
	/// </summary>
	public int ErrorCode { get { return errorCode; } set { errorCode = value; } }
	public DisconnectCause Cause {get { return cause; } }
	public string ShowMessageKey {get { return showMessageKey; } }
}
