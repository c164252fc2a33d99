/*
 * Keeps a purchase history in two parts: a flat list of PurchaseData searched by product and
 * transaction identifier, and a map from player ID to a list of UserPurchaseData. Product
 * identifiers are compared ignoring case, and the product-only lookups favour the entry nearest
 * the end of the list. AddUserPurchase creates per-player lists on demand, and RemoveUserPurchase
 * drops a list from the map once it is empty. The per-player getters and counters split each list
 * into records whose state is 4 and all others. A null or empty collection gives null, -1 or 0
 * instead of an error.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace SG2
{
	// 購入履歴データ
	[ProtoContract()]
    public sealed class PurchaseHistoryData : IPurchaseHistoryData
    {
        /// <summary>
        /// Starts both collections empty, unlike the copying constructor when it is given null.
        /// </summary>
        public PurchaseHistoryData()
        {
            purchases = new PurchaseDataList();
            userPurchases = new UserPurchaseDataMap();
        }

        /// <summary>
        /// Shares other's purchases list and userPurchases map instead of copying them, so later
        /// changes through either object show in both. With a null other, both properties stay
        /// null, which the lookup methods tolerate.
        /// </summary>
        public PurchaseHistoryData(PurchaseHistoryData other)
        {
            if (other == null)
            {
                return;
            }

            purchases = other.purchases;
            userPurchases = other.userPurchases;
        }

        // 購入記録リスト
		[ProtoMember(1, IsRequired = false)]
		public PurchaseDataList purchases
        {
            get;
            set;
        }

        // プレイヤーID毎の購入記録リスト
        [ProtoMember(2, IsRequired = false)]
        public UserPurchaseDataMap userPurchases
        {
            get;
            set;
        }


        /**
         * 内部処理
         */
        protected int GetPurchaseIndex(string productIdentifier)
        {
            // A missing or empty list gives -1 without searching.
            if (purchases == null
                || purchases.Count == 0)
            {
                return -1;
            }

            StringComparer comparer = StringComparer.InvariantCultureIgnoreCase;

            // Scans from the end so the most recently appended match wins: with matches at indexes
            // 1 and 4, index 4 is returned. Null entries are skipped, and product IDs are compared
            // ignoring case under the invariant culture.
            for (int i = purchases.Count - 1; i >= 0; i--)
            {
                if (purchases[i] == null)
                {
                    continue;
                }

                string testProductIdentifier = purchases[i].productIdentifier;
                if (comparer.Equals(testProductIdentifier, productIdentifier))
                {
                    return i;
                }
            }

            return -1;
        }

        /**
         * 購入記録の取得／設定／除去
         */
        public PurchaseData GetPurchase(string productIdentifier)
        {
            // Returns null when nothing matches, otherwise the latest match GetPurchaseIndex
            // found; the entry stays in the list.
            int index = GetPurchaseIndex(productIdentifier);
            if (index < 0)
            {
                return null;
            }

            return purchases[index];
        }

        public PurchaseData GetAndRemovePurchase(string productIdentifier)
        {
            int index = GetPurchaseIndex(productIdentifier);
            if (index < 0)
            {
                return null;
            }

            // Reads the entry before RemoveAt shifts later entries down, then removes just that
            // one; earlier entries for the same product stay for later calls.
            PurchaseData purchase = purchases[index];
            purchases.RemoveAt(index);
            return purchase;
        }

        public PurchaseData GetPurchase(string transactionIdentifier, string productIdentifier)
        {
            if (purchases == null)
            {
                return null;
            }

            // Unlike GetPurchaseIndex, this scans from the front and returns the first match. The
            // transaction ID goes through string.Compare, which is case-sensitive and
            // culture-aware, while the product ID ignores case. So a query of "tx1" and "GEM"
            // matches an entry with "tx1" and "gem", but not one with "TX1" and "gem".
            StringComparer comparer = StringComparer.InvariantCultureIgnoreCase;
            foreach (PurchaseData test in purchases)
            {
                string testTransactionIdentifier = test.transactionIdentifier;
                string testProductIdentifier = test.productIdentifier;

                if (string.Compare(testTransactionIdentifier, transactionIdentifier) == 0 &&
                    comparer.Equals(testProductIdentifier, productIdentifier))
                {
                    return test;
                }
            }

            return null;
        }

        public bool HasPurchase(string transactionIdentifier, string productIdentifier)
        {
            return (GetPurchase(transactionIdentifier, productIdentifier) != null);
        }

        public void AddUserPurchase(string userId, UserPurchaseData userPurchaseData)
        {
            // A null or empty userId or a null record is ignored.
            if(string.IsNullOrEmpty(userId) ||
                userPurchaseData == null)
            {
                return;
            }

            // userPurchasesが空なら新規作成
            UserPurchaseDataList userPurchaseDataList = null;
            // When the map is missing, it is created holding an empty list for this user. The
            // lookup below then finds that list, so the record still gets appended.
            if( userPurchases == null )
            {
                userPurchases = new UserPurchaseDataMap();
                userPurchaseDataList = new UserPurchaseDataList();
                userPurchases[userId] = userPurchaseDataList;
            }

            userPurchases.TryGetValue( userId, out userPurchaseDataList );
            // Creates the user's list on first use, or when the stored value is null, and stores
            // it under userId before appending.
            if( userPurchaseDataList == null )
            {
                userPurchaseDataList = new UserPurchaseDataList();
                userPurchases[userId] = userPurchaseDataList;
            }

            userPurchaseDataList.Add( userPurchaseData );
        }

        // 認証の種類は問わずマスタIDが引数のものを返す
        public UserPurchaseData GetUserPurchase( string userId )
        {
            // Walks the user's list from the end and returns the newest record whose state is not
            // 4; a user with no list gives null.
            UserPurchaseDataList userPurchaseDataList = GetUserPurchaseDataList( userId );
            UserPurchaseData userPurchaseData = null;
            if( userPurchaseDataList != null )
            {
                for( int i = userPurchaseDataList.Count - 1; i >= 0; i-- )
                {
                    userPurchaseData = userPurchaseDataList[i];
                    // ロールバック済み以外なら返す
                    if( userPurchaseData.state != 4 )
                    {
                        return userPurchaseData;
                    }
                }
            }

            return userPurchaseData;
        }

        public int GetUserPurchaseCount( string userId )
        {
            UserPurchaseDataList userPurchaseDataList = GetUserPurchaseDataList( userId );

            // Counts records whose state is not 4: states [1, 4, 2] give 2, and a user with no
            // list gives 0.
            int count = 0;
            if( userPurchaseDataList != null )
            {
                userPurchaseDataList.ForEach( delegate( UserPurchaseData userPurchase )
                {
                    // ロールバック済み以外を数える
                    if( userPurchase.state != 4 )
                    {
                        count++;
                    }
                } );
            }

            return count;
        }

        public UserPurchaseData GetCleanUpUserPurchase( string userId )
        {
            // Mirror of GetUserPurchase: walks from the end for the newest record whose state is
            // 4, and gives null for a user with no list.
            UserPurchaseDataList userPurchaseDataList = GetUserPurchaseDataList( userId );

            UserPurchaseData userPurchaseData = null;
            if( userPurchaseDataList != null )
            {
                for( int i = userPurchaseDataList.Count - 1; i >= 0; i-- )
                {
                    userPurchaseData = userPurchaseDataList[i];
                    // ロールバック済みなら返す
                    if( userPurchaseData.state == 4 )
                    {
                        return userPurchaseData;
                    }
                }
            }

            return userPurchaseData;
        }

        public int GetCleanUpUserPurchaseCount( string userId )
        {
            UserPurchaseDataList userPurchaseDataList = GetUserPurchaseDataList( userId );

            // Counts records with state 4, so states [1, 4, 2] give 1. With the same list, this
            // count and GetUserPurchaseCount always add up to the list length.
            int count = 0;
            if( userPurchaseDataList != null )
            {
                userPurchaseDataList.ForEach( delegate( UserPurchaseData userPurchase )
                {
                    // ロールバック済みを数える
                    if( userPurchase.state == 4 )
                    {
                        count++;
                    }
                } );
            }

            return count;
        }

        public void RemoveUserPurchase(UserPurchaseData userPurchase)
        {
            if(userPurchases == null ||
                userPurchases.Count == 0 ||
                userPurchase == null ||
                string.IsNullOrEmpty(userPurchase.userId))
            {
                return;
            }

            // userPurchaseから引けるuser_idのUserPurchaseDataListを取得
            string userId = userPurchase.userId;
            UserPurchaseDataList userPurchaseDataList;
            // The list is found under the record's own userId, so a record kept under some other
            // key is not found and nothing changes.
            if(userPurchases.TryGetValue(userId, out userPurchaseDataList))
            {
                if(userPurchaseDataList == null ||
                    userPurchaseDataList.Count == 0)
                {
                    return;
                }

                // List.Remove drops only the first entry equal to userPurchase by Equals, and does
                // nothing if there is none.
                userPurchaseDataList.Remove(userPurchase);

                // 空になった場合はMapから消す
                // 引数で渡ってくるuserIdに対応するUserPurchaseDataは必ずクリーンアップ済になっている
                if(userPurchaseDataList.Count == 0)
                {
                    // Dropping the emptied list makes GetUserPurchaseDataList return null for this
                    // user, the same as for a user never added.
                    userPurchases.Remove(userId);
                }
            }
        }

        protected UserPurchaseDataList GetUserPurchaseDataList( string userId )
        {
            // Gives null for a null or empty userId or a missing or empty map. For an unknown
            // user, TryGetValue leaves the out value null, so that case also gives null.
            if(string.IsNullOrEmpty(userId) ||
                userPurchases == null ||
                userPurchases.Count == 0)
            {
                return null;
            }

            UserPurchaseDataList userPurchaseDataList;
            userPurchases.TryGetValue (userId, out userPurchaseDataList);
            return userPurchaseDataList;

        }
    }
}
