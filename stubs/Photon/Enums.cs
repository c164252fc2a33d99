// Stand-in for Photon: the enums the game names, and the states a connection passes through.
public enum PeerState
{
	PeerCreated,
	Connecting,
	ConnectedToMaster,
	JoinedLobby,
	Joining,
	Joined,
	Leaving,
	Disconnecting
}

public enum DisconnectCause
{
	ExceptionOnConnect,
	TimeoutDisconnect,
	InternalReceiveException,
	DisconnectByServer,
	DisconnectByServerUserLimit,
	Exception,
	InvalidRegion,
	MaxCcuReached
}

public enum PhotonLogLevel { ErrorsOnly }

public enum PhotonTargets { All, Others }
