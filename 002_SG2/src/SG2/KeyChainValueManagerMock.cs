namespace SG2
{
	/// <summary>
	/// Keeps the value in memory only, for a login that must not touch the real keychain or its
	/// backup file.
	/// </summary>
	public class KeyChainValueManagerMock : IKeyChainValueManager
	{
		public KeyChainValueManagerMock() {
			Data = null;
		}
		// IKeyChainValueManager
		public string Data { get; set; }
		public bool Delete() {
			Data = null;
			return true;
		}
	}
}
