namespace SG2
{
	/// <summary>
	/// What a ClientAPI needs from the account: the token that signs the request and the cipher
	/// derived from it. Both are null while no valid token is held.
	/// </summary>
	public interface IUserAccountManager
	{
		string AuthToken { get; }

		AESCrypt Crypt { get; }
	}
}
