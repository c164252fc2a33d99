namespace SG2
{
	/// <summary>
	/// One string kept in the keychain (and its backup file); null when nothing is stored.
	/// </summary>
	public interface IKeyChainValueManager
	{
		string Data { get; set; }

		bool Delete();
	}
}
