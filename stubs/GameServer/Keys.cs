// Stand-in for the game's API and download server: the ciphers, made by the game's own key functions.
namespace GameServer
{
	static class Keys
	{
		// The cipher of an API call: the client makes it from the token it sends (auth token, nonce or pass phrase).
		public static AESCrypt User(string token) { return new AESCrypt(SG2Instance.GetUserAPISecret(token)); }

		// The cipher of inheriting/perform: UserDataTransferPerformAPI makes it with a 128-bit key.
		public static AESCrypt Perform(string passPhrase) { return new AESCrypt(SG2Instance.GetUserAPISecret(passPhrase), null, 128); }

		// The cipher of downloaded assets (SG2Instance builds ClientResourceManager with it).
		public static AESCrypt Download() { return new AESCrypt(SG2Instance.GetSharedDownloadSecret()); }
	}
}
