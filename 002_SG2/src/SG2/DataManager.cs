using System.IO;

namespace SG2
{
	/// <summary>
	/// Base of the local stores: one T kept in an encrypted database file under the persistent
	/// data path. Subclasses set _database in their constructor.
	/// </summary>
	public abstract class DataManager<T> where T : class, new()
	{
		protected SecureSerializableDatabase<T> _database;

		// True once Data is replaced and not yet written.
		protected bool _isDirty = false;

		/**
		 * データベースファイルのパスを作成する
		 * @param fileName ファイル名
		 */
		protected static string BuildPathToDatabase(string fileName)
		{
			return Path.Combine(IOUtils.GetPersistentDataPath(), fileName);
		}

		/// <summary>
		/// Reading loads the file on first use; setting only replaces the object in memory.
		/// </summary>
		public T Data
		{
			get { return _database.Data; }
			set
			{
				_database.Data = value;
				_isDirty = true;
			}
		}

		/**
		 * データを保存する
		 * @param force falseの場合は、Dataが差し替えられている時だけ保存する
		 * @return 保存に成功したか（保存不要の場合もtrue）
		 */
		public bool Save(bool force)
		{
			if (!force && !_isDirty)
			{
				return true;
			}

			bool result = _database.Serialize();
			if (result)
			{
				_isDirty = false;
			}
			return result;
		}

		/**
		 * メモリ上のデータとファイルを削除する
		 */
		public void Delete()
		{
			_database.Delete();
			_isDirty = false;
		}
	}
}
