/*
 * Decides which speech balloons may be shown at each UI place and loads their image frames. Static
 * tables map the BalloonPlaceKind and BalloonIndexKind values to the string keys used by SG2
 * master and user balloon data. isValidFlags starts with every known balloon allowed, and
 * SetBalloonValidFlags applies user data that can switch entries off. IsShowBalloon combines those
 * flags with the master data's from/to window, unless a place and index are registered for a
 * special check delegate. Frame resources follow the numbered path scheme in GetResourcesIdList,
 * and LoadBalloonTexture instantiates one BalloonTexture per frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class BalloonManager
{

    // 吹き出し呼び出し位置
    public enum BalloonPlaceKind
    {
        GlobalNavi,
        ShopList,
        SoulList,
        Invalid = -1
    }

    // 吹き出し
    public enum BalloonIndexKind
    {
        Shop,
        Soul,
        Soul00001,
        Soul00002,
        Soul00003,
        Soul00004,
        Soul00005,
        Soul00006,
        Soul00007,
        Invalid = -1
    }

    /// <summary>
    /// Signature for a per-balloon replacement of the common display check, looked up in
    /// specialMethodsForIsShow.
    /// </summary>
    public delegate bool IsShowBalloonDelegate(BalloonPlaceKind place, BalloonIndexKind index);

    /// <summary>
    /// Links a product id to the Balloon and Transform of the list row that shows it. It starts
    /// with an empty id and null references.
    /// </summary>
    public class BalloonRowData
    {
        private string productId;
        public string ProductId
        {
            get { return productId; }
            set { productId = value; }
        }

        private Balloon rowBalloon;
        public Balloon RowBalloon
        {
            get { return rowBalloon; }
            set { rowBalloon = value; }
        }

        Transform rowTransform;
        public Transform RowTransform
        {
            get { return rowTransform; }
            set { rowTransform = value; }
        }

        public BalloonRowData()
        {
            this.ProductId = string.Empty;
            this.RowBalloon = null;
            this.RowTransform = null;
        }
    }

    // ゲーム側で使用する吹き出しモック
    public class Balloon
    {
        public uint balloonId;
        public GameObject balloonObject;
    }

    /// <summary>
    /// Enum-to-key tables. Lookups from strings go the other way by scanning the values.
    /// </summary>
    protected static Dictionary<BalloonPlaceKind, string> balloonPlaces;
    protected static Dictionary<BalloonIndexKind, string> balloonIndexes;

    /// <summary>
    /// Display permission per place and per index. A missing place or index reads as not allowed.
    /// </summary>
    protected static Dictionary<BalloonPlaceKind, Dictionary<BalloonIndexKind, bool>> isValidFlags;
    /// <summary>
    /// Balloons listed here bypass the common check and use the matching delegate in
    /// specialMethodsForIsShow. Both tables start empty.
    /// </summary>
    protected static Dictionary<BalloonPlaceKind, List<BalloonIndexKind>> specialCheckBalloons;
    protected static Dictionary<BalloonPlaceKind, Dictionary<BalloonIndexKind, IsShowBalloonDelegate>> specialMethodsForIsShow;

    static BalloonManager()
    {
        balloonPlaces = new Dictionary<BalloonPlaceKind, string>();
        balloonPlaces.Add(BalloonPlaceKind.GlobalNavi, "globalNavi");
        balloonPlaces.Add(BalloonPlaceKind.ShopList, "shopList");
        balloonPlaces.Add(BalloonPlaceKind.SoulList, "soulList");

        balloonIndexes = new Dictionary<BalloonIndexKind, string>();
        balloonIndexes.Add(BalloonIndexKind.Shop, "shop");
        balloonIndexes.Add(BalloonIndexKind.Soul, "soul");
        balloonIndexes.Add(BalloonIndexKind.Soul00001, "jp.co.ralletro.kusari.soul.00001");
        balloonIndexes.Add(BalloonIndexKind.Soul00002, "jp.co.ralletro.kusari.soul.00002");
        balloonIndexes.Add(BalloonIndexKind.Soul00003, "jp.co.ralletro.kusari.soul.00003");
        balloonIndexes.Add(BalloonIndexKind.Soul00004, "jp.co.ralletro.kusari.soul.00004");
        balloonIndexes.Add(BalloonIndexKind.Soul00005, "jp.co.ralletro.kusari.soul.00005");
        balloonIndexes.Add(BalloonIndexKind.Soul00006, "jp.co.ralletro.kusari.soul.00006");
        balloonIndexes.Add(BalloonIndexKind.Soul00007, "jp.co.ralletro.kusari.soul.00007");

        specialCheckBalloons = new Dictionary<BalloonPlaceKind, List<BalloonIndexKind>>();
        specialMethodsForIsShow = new Dictionary<BalloonPlaceKind, Dictionary<BalloonIndexKind, IsShowBalloonDelegate>>();

        // 吹き出し表示可能情報初期化
        InitializeBalloonValidFlags();
    }

    public static Dictionary<BalloonIndexKind, string> BalloonIndexes
    {
        get { return balloonIndexes; }
    }

    // 表示可否初期化(ユーザ情報のセット前は表示しない)
    protected static void InitializeBalloonValidFlags()
    {
        Dictionary<BalloonIndexKind, bool> flag;
        // globalNavi
        flag = new Dictionary<BalloonIndexKind, bool>();
        // Every known balloon starts as allowed. Each place lists only its own indexes, for
        // example Shop only under GlobalNavi.
        flag.Add(BalloonIndexKind.Shop, true);
        isValidFlags = new Dictionary<BalloonPlaceKind, Dictionary<BalloonIndexKind, bool>>();
        isValidFlags.Add(BalloonPlaceKind.GlobalNavi, flag);
        // shopList
        flag = new Dictionary<BalloonIndexKind, bool>();
        flag.Add(BalloonIndexKind.Soul, true);
        isValidFlags.Add(BalloonPlaceKind.ShopList, flag);
        // soulList
        flag = new Dictionary<BalloonIndexKind, bool>();
        flag.Add(BalloonIndexKind.Soul00001, true);
        flag.Add(BalloonIndexKind.Soul00002, true);
        flag.Add(BalloonIndexKind.Soul00003, true);
        flag.Add(BalloonIndexKind.Soul00004, true);
        flag.Add(BalloonIndexKind.Soul00005, true);
        flag.Add(BalloonIndexKind.Soul00006, true);
        flag.Add(BalloonIndexKind.Soul00007, true);
        isValidFlags.Add(BalloonPlaceKind.SoulList, flag);
    }

    // 吹き出しで使用する画像リソースIDリストを取得する
    public static List<string> GetValidBalloonResourceIdList()
    {
        List<string> convetList = new List<string>();
        // Collects frame resource ids for every master balloon entry that currently passes
        // IsShowBalloon. With no master balloon data the list is empty.
        if (SG2Instance.Master.Data.balloons != null)
        {
            SG2.MasterBalloonPlaceMap balloonPlaces = SG2Instance.Master.Data.balloons;
            foreach (string place in balloonPlaces.Keys)
            {
                foreach (string index in balloonPlaces[place].Keys)
                {
                    SG2.MasterBalloonData data = balloonPlaces[place][index];
                    // The string overload converts master keys back to enums. Keys this class does
                    // not know resolve to false and are skipped.
                    if (IsShowBalloon(place, index))
                    {
                        convetList.AddRange(GetResourcesIdList(data.balloonId));
                    }
                }
            }
        }
        else
        {
            // 何もしない
        }

        return convetList;
    }

    public static List<string> GetResourcesIdList(uint balloonId)
    {
        List<string> balloonTextureIdList = new List<string>();
        string resourceId;
        uint cnt = 0;
        while (true)
        {
            // Frames are numbered from 1 and probed in order until the first missing one. For
            // example, balloonId 12 tries balloons/12/1.png, balloons/12/2.png and so on. If
            // frames 1 to 3 exist and 4 does not, three ids are returned, and any frames after a
            // gap are never reached.
            cnt++;
            resourceId = string.Format("balloons/{0}/{1}.png", balloonId.ToString(), cnt);
            if (HasBannerResource(resourceId))
            {
                balloonTextureIdList.Add(resourceId);
            }
            else
            {
                break;
            }
        }
        return balloonTextureIdList;
    }

    // リソースが存在するかを取得する
    protected static bool HasBannerResource(string resourceId)
    {
        // Checks that the id is known to the client resource catalogue.
        return SG2Instance.ClientResource.IsValidResourceId(resourceId);
    }

    // 指定の吹き出しを表示するかを取得する(文字列指定バージョン)
    public static bool IsShowBalloon(string strPlace, string strIndex)
    {
        bool result = false;

        BalloonPlaceKind place = BalloonPlaceKind.Invalid;
        BalloonIndexKind index = BalloonIndexKind.Invalid;

        // 引数の文字列から実引数へ変換
        if (balloonPlaces.ContainsValue(strPlace))
        {
            // Reverse lookup from key string to enum. An unknown string leaves the value at
            // Invalid, and either Invalid value makes the result false.
            foreach (BalloonPlaceKind key in balloonPlaces.Keys)
            {
                if (balloonPlaces[key] == strPlace)
                {
                    place = key;
                }
            }
        }
        if (balloonIndexes.ContainsValue(strIndex))
        {
            foreach (BalloonIndexKind key in balloonIndexes.Keys)
            {
                if (balloonIndexes[key] == strIndex)
                {
                    index = key;
                }
            }
        }

        // 有効な要求データの場合に吹き出しの表示可否を取得する
        if (place != BalloonPlaceKind.Invalid && index != BalloonIndexKind.Invalid)
        {
            result = IsShowBalloon(place, index);
        }

        return result;
    }
    // 指定の吹き出しを表示するかを取得する(列挙型指定バージョン)
    public static bool IsShowBalloon(BalloonPlaceKind place, BalloonIndexKind index)
    {
        bool result = false;
        // A balloon listed for a special check but with no delegate registered returns false
        // instead of falling back to the common check.
        if (specialCheckBalloons.ContainsKey(place)
            && specialCheckBalloons[place].Contains(index))
        {
            // 特別な条件チェックテーブルに存在する場合
            if (specialMethodsForIsShow.ContainsKey(place)
                && specialMethodsForIsShow[place].ContainsKey(index))
            {
                result = specialMethodsForIsShow[place][index](place, index);
            }
        }
        else
        {
            // 吹き出し共通の表示条件に沿った結果を返す
            result = IsShowBalloonCommon(place, index);
        }

        return result;
    }
    // 吹き出し共通の表示条件に沿った表示可否を返す
    protected static bool IsShowBalloonCommon(BalloonPlaceKind place, BalloonIndexKind index)
    {
        bool result = false;
        if (IsShow(place, index))
        {
            result = true;
        }

        return result;
    }

    // 表示可能な吹き出しかを取得する
    protected static bool IsShow(BalloonPlaceKind place, BalloonIndexKind index)
    {
        bool result = false;
        // The balloon is shown only when the current time is inside the master data window and the
        // flag table allows it.
        if (IsValidTerm(place, index)
            && IsValidBalloon(place, index))
        {
            result = true;
        }

        return result;
    }

    // 吹き出し有効期間内か
    protected static bool IsValidTerm(BalloonPlaceKind place, BalloonIndexKind index)
    {
        bool result = false;

        SG2.MasterBalloonData balloonData = GetBalloonData(place, index);
        if (balloonData != null)
        {
            uint now = TimeUtils.LongToUint(SG2Instance.Client.CurrentRemoteTime);

            // Both bounds are inclusive: with from 100 and to 200, the times 100 and 200 both
            // pass.
            if (balloonData.from <= now && now <= balloonData.to)
            {
                result = true;
            }
        }

        return result;
    }

    // 現状で表示すべき吹き出し情報
    protected static bool IsValidBalloon(BalloonPlaceKind place, BalloonIndexKind index)
    {
        bool result = false;

        if (isValidFlags.ContainsKey(place))
        {
            if (isValidFlags[place].ContainsKey(index))
            {
                if (isValidFlags[place][index])
                {
                    result = true;
                }
            }
            else
            {
                // error
            }
        }
        else
        {
            // error
        }

        return result;
    }

    // 指定の吹き出し情報を取得する
    public static SG2.MasterBalloonData GetBalloonData(BalloonPlaceKind place, BalloonIndexKind index)
    {
        bool isValidData = true;
        SG2.MasterBalloonData result = null;

        if (!balloonPlaces.ContainsKey(place))
        {
            isValidData = false;
        }
        if (!balloonIndexes.ContainsKey(index))
        {
            isValidData = false;
        }

        // Master data is keyed by the place string and then by the index string. A missing level
        // at either step returns null.
        if (isValidData && SG2Instance.Master.Data.balloons.ContainsKey(balloonPlaces[place]))
        {
            SG2.MasterBalloonIndexMap balloonIndexList = SG2Instance.Master.Data.balloons[balloonPlaces[place]];
            if (balloonIndexList.ContainsKey(balloonIndexes[index]))
            {
                result = balloonIndexList[balloonIndexes[index]];
            }
            else
            {
                // 引数検索に失敗
            }
        }
        else
        {
            // 引数検索に失敗
        }

        return result;
    }

    // 吹出し表示可能情報をセットする
    public static void SetBalloonValidFlags(SG2.UserBalloonPlaceMap balloonValidInfo)
    {
        // Null input changes nothing. Place and index strings are converted back to enums by
        // scanning the static tables, and unknown strings are logged through Dbg.Error.
        if (balloonValidInfo != null)
        {
            foreach (string place in balloonValidInfo.Keys)
            {
                if (balloonPlaces.ContainsValue(place))
                {
                    SG2.UserBalloonIndexMap balloonValid = null;
                    SG2.UserBalloonData data = null;
                    BalloonPlaceKind targetPlace = BalloonPlaceKind.Invalid;
                    BalloonIndexKind targetIndex = BalloonIndexKind.Invalid;

                    foreach (BalloonPlaceKind key in balloonPlaces.Keys)
                    {
                        if (balloonPlaces[key] == place)
                        {
                            targetPlace = key;

                            balloonValid = balloonValidInfo[place];
                        }
                    }
                    if (balloonValid != null)
                    {
                        foreach (string index in balloonValid.Keys)
                        {
                            if (balloonIndexes.ContainsValue(index))
                            {
                                foreach (BalloonIndexKind key in balloonIndexes.Keys)
                                {
                                    if (balloonIndexes[key] == index)
                                    {
                                        targetIndex = key;

                                        data = balloonValid[index];
                                    }
                                }
                            }
                            else
                            {
                                // 吹き出し一覧に存在しないデータは無視
                                Dbg.Error(string.Format("[BalloonResourceContainer] Invalid balloonIndex kind : index = {0}", index));
                            }
                            if (data != null)
                            {
                                if (isValidFlags.ContainsKey(targetPlace))
                                {
                                    if (isValidFlags[targetPlace].ContainsKey(targetIndex))
                                    {
                                        // Only false is written, so a balloon disabled here stays
                                        // disabled. A true display value leaves the current flag
                                        // unchanged.
                                        if (!data.display)
                                        {
                                            isValidFlags[targetPlace][targetIndex] = data.display;
                                        }
                                    }
                                    else
                                    {
                                        // 吹き出し一覧に存在しないデータは無視
                                        Dbg.Error(string.Format("[BalloonResourceContainer] BalloonIndex is not exists in isValidFlags : index = {0}", targetIndex));
                                    }
                                }
                                else
                                {
                                    // 吹き出し一覧に存在しないデータは無視
                                    Dbg.Error(string.Format("[BalloonResourceContainer] BalloonPlace is not exists in isValidFlags : place = {0}", targetPlace));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // 吹き出し一覧に存在しないデータは無視
                    Dbg.Error(string.Format("[BalloonResourceContainer] Invalid balloonPlace kind : place = {0}", place));
                }
            }
        }
    }

    // 吹き出し再生用のテクスチャを読み込み、アニメーション再生用のオブジェクトに追加する
    // テクスチャの配置は吹き出しのparentに依存している
    public static List<BalloonTexture> LoadBalloonTexture(GameObject balloonTexturePrefab, Transform parent, BalloonPlaceKind placeKind, BalloonIndexKind indexKind)
    {
        List<string> resource = new List<string>();
        SG2.MasterBalloonData balloonData = GetBalloonData(placeKind, indexKind);
        List<BalloonTexture> textures = new List<BalloonTexture>();
        if (balloonData != null)
        {
            resource = GetResourcesIdList(balloonData.balloonId);
            foreach (string resourceId in resource)
            {
                // One prefab instance is created under parent for each frame resource id, in frame
                // order.
                GameObject balloonObject = NGUIUtils.Instantiate(balloonTexturePrefab, parent, null);
                BalloonTexture texture = balloonObject.GetComponent<BalloonTexture>();
                texture.Load(
                    resourceId,
                    true,
                    true,
                    (ResourceUITexture tex, bool success) =>
                    {
                        // Textures join the returned list only from the load callback and only on
                        // success. Each one is lifted by half the y of GetSize above the parent
                        // origin.
                        if (success)
                        {
                            texture.gameObject.transform.parent = parent;
                            texture.gameObject.transform.localPosition = new Vector3(0, texture.GetSize().y * 0.5f, 0);
                            textures.Add(texture);
                        }
                    }
                );
            }
        }
        return textures;
    }

    // 吹き出し用の文字列をenum型へ変換
    public static BalloonManager.BalloonIndexKind ConvertSoulIndex(string productId)
    {
        // Reverse lookup of a product id to its enum. An unknown id is logged and returns Invalid.
        BalloonManager.BalloonIndexKind result = BalloonIndexKind.Invalid;
        if (balloonIndexes.ContainsValue(productId))
        {
            foreach (BalloonIndexKind index in balloonIndexes.Keys)
            {
                if (balloonIndexes[index] == productId)
                {
                    result = index;
                    break;
                }
            }
        }
        else
        {
            Dbg.Error(string.Format("[BalloonResourceContainer] productId is not exists in balloonIndexes : productId = {0}", productId));
        }
        return result;
    }

    // 吹き出しを開放する
    public static void ReleaseBalloon(Balloon balloon)
    {
        if (balloon != null && balloon.balloonObject != null)
        {
            // The controller destroys its BalloonTexture components before the balloon GameObject
            // itself is destroyed. A null balloon or null object does nothing.
            BalloonController controller = balloon.balloonObject.GetComponent<BalloonController>();
            controller.ReleaseTexture();
            GameObject.DestroyImmediate(balloon.balloonObject);
            balloon = null;
        }
    }
}
