using System;

/// <summary>
/// Facts about the device the game runs on.
/// </summary>
public class DeviceInfo
{
	/// <summary>
	/// Dotted version of the operating system, e.g. "10.0.19045.0"; callers read the part before
	/// the first dot as the major version.
	/// </summary>
	public static string OSVersion
	{
		get { return Environment.OSVersion.Version.ToString(); }
	}

	protected static string _xdeviceID;

	/// <summary>
	/// Id of this device for the X-udid header: an MD5 hex of the machine and user names, so it
	/// stays the same across launches.
	/// </summary>
	public static string XdeviceID
	{
		get
		{
			if (_xdeviceID == null)
			{
				_xdeviceID = MD5.Hash(Environment.MachineName + "/" + Environment.UserName);
			}
			return _xdeviceID;
		}
	}
}
