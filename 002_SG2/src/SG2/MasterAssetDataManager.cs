/*
 * Holds the master asset record in an encrypted protobuf store and looks up entries in it.
 * Resources are found by string ID in the files collection, and URLs by position in the urls list.
 * Both lookups return null when the data or its collection has not been loaded.
 */
using UnityEngine;
using System;

namespace SG2
{
	public class MasterAssetDataManager : DataManager<MasterAssetData>
	{
		/**
		 * マスターアセットデータ管理領域の初期化
		 */
		public MasterAssetDataManager(AESCrypt crypt)
		{
			string path_ = BuildPathToDatabase("b3jcgki18hjf38co");

			_database = new SecureProtoBufDatabase<MasterAssetData>("MasterAsset", path_, crypt);
		}

		/**
		 * リソースIDにマッチするファイルのアクセスパスを取得する
		 * @param resourceId リソースID
		 * @return ファイル情報、不明な場合はnull
		 */
		public MasterAssetFileData GetResourceById(string resourceId)
		{
			if (_database.Data == null || _database.Data.files == null)
			{
				return null;
			}

			// The ID is used directly as the key, so how an unknown ID behaves depends on the
			// indexer of files.
			MasterAssetFileData file_ = _database.Data.files[resourceId];
			return file_;
		}

		/**
		 * URLインデックスにマッチするURLを取得する
		 * @param index 取得したいURLのインデックス
		 * @return 取得したURLの文字列、不明な場合はnull
		 */
		public string GetUrlByIndex(uint index)
		{
			// With urls.Count of 3, indexes 0 to 2 pass and an index of 3 returns null. Because
			// index is unsigned, no negative case exists.
			if (_database.Data == null || _database.Data.urls == null || index >= (uint)_database.Data.urls.Count)
			{
				return null;
			}

			string result = _database.Data.urls[(int)index];

			// An empty URL entry is reported as null, the same as a missing one.
			if (String.IsNullOrEmpty(result))
			{
				return null;
			}

			return result;
		}
	}
}
