namespace SG2
{
	/// <summary>
	/// The user data store as the API classes and UserAccountManager see it, so a test or a
	/// one-off login can put a memory-only store (UserDataManagerMock) in its place.
	/// </summary>
	public interface IUserDataManager
	{
		UserData Data { get; set; }

		/// <summary>
		/// Returns null on success, or the error that left Data unchanged.
		/// </summary>
		APIError UpdateData(UserDataUpdateHandler callback, bool save = true);

		bool Save(bool force);

		void Delete();
	}
}
