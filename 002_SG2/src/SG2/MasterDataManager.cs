/*
 * Sets up the encrypted protobuf store that holds the master data record, with no accessors of its
 * own.
 */
using UnityEngine;

namespace SG2
{
	public class MasterDataManager : DataManager<MasterData>
	{
		/**
		 * マスターデータ管理領域の初期化
		 */
		public MasterDataManager(AESCrypt crypt)
		{
			string path_ = BuildPathToDatabase("z4oyaaw92vpwepbu");

			_database = new SecureProtoBufDatabase<MasterData>("Master", path_, crypt);
		}
	}
}
