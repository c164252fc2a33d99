/*
 * Applies changes to the stored user record through a callback that edits a copy, so the current
 * record is replaced only when the edit passes its checks. The shared check runs the callback with
 * the previous record, the copy and the current epoch seconds, then rejects any change of registry
 * user id. The persistent manager stores the accepted copy and rolls back if saving fails, while
 * the mock keeps it only in memory.
 */
#define SYSLOG_WARNING

using UnityEngine;

namespace SG2
{
	public class UserDataManagerUtils {
		/// <summary>
		/// Returns null when the update is accepted; a false callback result becomes a
		/// user_data_checks error whose code is taken from the copy's LastValidationError.
		/// </summary>
		public static APIError UpdateData(UserData prevData, UserData curData, UserDataUpdateHandler callback) {
			uint nowUnixTime = TimeUtils.SecondsSinceEpoch();
			if (!callback(prevData, curData, nowUnixTime)) {
				Debug.LogWarning("UserData validation failed!");
				return new APIClientError("user_data_checks", (int)curData.LastValidationError);
			}
			// The id check applies only when both records and both registries are present, so an
			// update with no previous record passes it.
			if (prevData != null && curData != null && prevData.registry != null && curData.registry != null) {
				if (prevData.registry.userId != curData.registry.userId) {
					Debug.LogWarning("UserData userId unexpectedly changed!");
					return new APIClientError("user_change_check", 4);
				}
			}
			return null;
		}
	}
	public class UserDataManager : DataManager<UserData>, IUserDataManager
	{
		public UserDataManager(AESCrypt crypt) {
			string path = BuildPathToDatabase("vde33jlz5dch5axo");
			_database = new SecureProtoBufDatabase<UserData>("User", path, crypt);
		}
		public APIError UpdateData(UserDataUpdateHandler callback, bool save = true) {
			UserData prevData = Data;
			UserData curData = new UserData(prevData);
			APIError error = UserDataManagerUtils.UpdateData(prevData, curData, callback);
			if (error != null) {
				return error;
			}
			if (prevData != null && curData != null && prevData.registry != null && curData.registry != null) {
				if (prevData.registry.userId != curData.registry.userId) {
					Debug.LogWarning("UserData userId unexpectedly changed!");
					return new APIClientError("user_change_check", 4);
				}
			}
			// The copy becomes current before saving, and a failed save puts the previous record
			// back so the in-memory data matches what was stored.
			Data = curData;
			if (save) {
				if (!Save(true)) {
					Data = prevData;
					return new APIClientError("data_storage", 4);
				}
			}
			return null;
		}

		// IUserDataManager
		bool IUserDataManager.Save(bool force) {
			return Save(force);
		}
		void IUserDataManager.Delete() {
			Delete();
		}
		UserData IUserDataManager.Data {
			get { return Data;}
			set { Data = value;}
		}
	}

	public class UserDataManagerMock : IUserDataManager
	{
		public UserDataManagerMock() {
			Data = null;
		}
		// IUserDataManager
		public UserData Data { get; set; }
		public APIError UpdateData(UserDataUpdateHandler callback, bool save = true) {
			UserData prevData = Data;
			UserData curData = new UserData(prevData);
			APIError error = UserDataManagerUtils.UpdateData(prevData, curData, callback);
			if (error != null) {
				return error;
			}
			Data = curData;
			return null;
		}
		public void Delete() {
			Data = null;
		}
		/// <summary>
		/// Nothing is persisted, so saving always reports success.
		/// </summary>
		public bool Save(bool force) {
			return true;
		}
	}
}
