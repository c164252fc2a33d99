namespace SG2
{
	/// <summary>
	/// Edits the user data on a copy; the callback returns false to reject the edit.
	/// </summary>
	public delegate bool UserDataUpdateHandler(UserData prevData, UserData curData, uint now);
}
