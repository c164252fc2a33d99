/*
 * Keeps the purchase history record in an encrypted protobuf store and updates it in a single
 * step. UpdatePurchaseHistoryData copies the current data, lets a caller edit the copy, and then
 * commits and saves it. If the caller rejects the edit, nothing changes. If the save fails, the
 * previous data is put back in memory.
 */
using UnityEngine;
using System;

namespace SG2
{
	public class PurchaseDataManager : DataManager<PurchaseHistoryData>
	{
		/**
		 * 課金履歴データ管理領域の初期化
		 */
		public PurchaseDataManager(AESCrypt crypt)
		{
			string path_ = BuildPathToDatabase("vat9jylzfw2s4nds");

			_database = new SecureProtoBufDatabase<PurchaseHistoryData>("Purchase", path_, crypt);
		}

		/**
		 * 課金履歴リストを更新する
		 * @param userId データの更新に使用するユーザーID
		 * @param onProcess 課金履歴リストの編集処理時に呼び出されるイベントハンドラー
		 * @param onSuccess データ読み込み領域への反映と保存が正常に終了した際に呼び出されるイベントハンドラー
		 * @param onProcessError データの編集に失敗した際に呼び出されるイベントハンドラー
		 * @param onSaveError データの保存に失敗した際に呼び出されるイベントハンドラー
		 */
		public void UpdatePurchaseHistoryData(string userId = null,
											  OnProcessHandler onProcess = null,
											  Action onSuccess = null,
											  Action onProcessError = null,
											  Action onSaveError = null)
		{
			PurchaseHistoryData previousData_ = Data;
			// The copy is edited, and previousData_ is kept so that it can be restored if the save
			// fails.
			PurchaseHistoryData currentData_  = new PurchaseHistoryData(previousData_);

			// データが存在しない場合は、空のリストを用いてデータの編集を行う
			if (currentData_.purchases == null)
			{
				currentData_.purchases = new PurchaseDataList();
			}
			else
			{
				// 編集中のデータに影響しないように、別のインスタンスを用いる
				currentData_.purchases = new PurchaseDataList(currentData_.purchases);
			}

			// ユーザー単位の課金履歴の管理領域が存在しない場合は、空のリストを用いてデータの編集を行う
			if (currentData_.userPurchases == null)
			{
				currentData_.userPurchases = new UserPurchaseDataMap();
			}
			else
			{
				// 編集中のデータに影響しないように、別のインスタンスを用いる
				currentData_.userPurchases = new UserPurchaseDataMap(currentData_.userPurchases);
			}

			// ユーザーIDが指定されている場合は、ユニーク課金アイテム用の課金履歴リストも用意する
			if (!String.IsNullOrEmpty(userId))
			{
				// A key that is present but maps to null gets a new list, the same as an absent
				// key. A null or empty userId skips per-user setup completely.
				if (currentData_.userPurchases.ContainsKey(userId) == false || currentData_.userPurchases[userId] == null)
				{
					currentData_.userPurchases[userId] = new UserPurchaseDataList();
				}
				else
				{
					// 編集中のデータに影響しないように、別のインスタンスを用いる
					currentData_.userPurchases[userId] = new UserPurchaseDataList(currentData_.userPurchases[userId]);
				}
			}

			// 課金履歴データの編集を行う
			if (onProcess != null && onProcess(currentData_) == false)
			{
				// 編集処理がfalseを返した場合はデータの編集に失敗したものとして処理する
				if (onProcessError != null)
				{
					onProcessError();
				}

				// Returning before Data is assigned leaves both memory and storage unchanged. When
				// onProcess is null, the copy is committed without edits.
				return;
			}

			// 編集したデータをメモリ上に反映させて保存処理を行う
			Data = currentData_;

			// Data is swapped in before Save is called, so a failed save must roll the assignment
			// back to previousData_.
			if (!Save(true))
			{
				// 保存に失敗した場合は、メモリ上のデータを元に戻す
				Data = previousData_;

				// 保存に失敗した場合はエラーを通知する
				if (onSaveError != null)
				{
					// At this point Data already holds previousData_ again, so a handler sees the
					// state from before the update.
					onSaveError();
				}
			}
			else
			{
				// 成功したことを通知する
				if (onSuccess != null)
				{
					// Called only after the new data is both in memory and saved.
					onSuccess();
				}
			}
		}

		/**
		 * 編集する課金履歴データを取得する際に使用するデリゲート
		 * @param currentData 編集する課金履歴データ
		 * @return 編集を行った場合は、編集したデータを含むtrueを返すように処理を行う
		 */
		public delegate bool OnProcessHandler(PurchaseHistoryData currentData);
	}
}
