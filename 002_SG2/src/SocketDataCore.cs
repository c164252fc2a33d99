/// <summary>
/// ソケット通信 送受信データ　基礎
/// </summary>
abstract public class SocketDataCore : ISocketDataCore
{
    /// <summary>
    /// ソケット通信メッセージタイプ
    /// </summary>
    public enum SocketMessageType
    {
        ///<summary>未定義</summary>
        UNKNOWN,
        ///<summary>ドロップ生成</summary>
        PRODUCE_PUZZLE,
        ///<summary>ドロップ消去</summary>
        CONSUME_PUZZLE,
        ///<summary>ドロップ連結</summary>
        CONNECT_PUZZLE,
        ///<summary>ドロップ連結キャンセル</summary>
        CONNECT_CANCEL,
        ///<summary>味方ドロップ回復</summary>
        USER_HEAL_PAZZLE,
        ///<summary>味方攻撃</summary>
        ALLY_ATTACK,
        ///<summary>敵攻撃</summary>
        ENEMY_ATTACK,
        ///<summary>敵先制攻撃</summary>
        ENEMY_PREEMTIVE_ATTACK,
        ///<summary>ドロップ置き換え</summary>
        CHANGE_PUZZLE,
        ///<summary>コンテニュー</summary>
        CONTINUE,
        ///<summary>ターンスキップ</summary>
        TURN_SKIP,
        ///<summary>スキル（アクティブ、リーダー）実行</summary>
        EXECUTE_SKILL, 
        ///<summary>スキルのカウンター</summary>
        SKILL_COUNTER,
		///<summary>血塗れの戦場の開始</summary>
		START_BLOOD_BURST,
		///<summary>血塗れの戦場の終了</summary>
		RESULT_BLOOD_BURST,
		///<summary>血塗れの戦場の合計ダメージ</summary>
		RESULT_BLOOD_TOTAL_DAMAGE,
		///<summary>エモートの送信</summary>
		EMOTE,
		///<summary>キック情報</summary>
		KICK,
        ///<summary>メッセージタイプの最大値</summary>
        MAX,
    }
    
    // =======================================================

    /// <summary>
    /// メッセージタイプ
    /// </summary>
    protected SocketMessageType _messageType;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="messageType"></param>
    public SocketDataCore(SocketMessageType messageType)
    {
        // Each subclass passes its own fixed SocketMessageType here, so a payload's type follows
        // from its class rather than from its fields.
        _messageType  = messageType;
    }
    /// <summary>
    /// メッセージタイプを所得
    /// </summary>
    public SocketMessageType MessageType
    {
        // Read-only from outside. The enum values are implicit and sequential from UNKNOWN = 0, so
        // inserting a member renumbers every member after it, including MAX.
        get{ return _messageType; }
    }
}

/// <summary>
/// ドロップ生成データクラス
/// </summary>
public class SocketProducePuzzleData : SocketDataCore
{
    /// <summary>
    /// 生成ドロップ数
    /// </summary>
    public int puzzleCount;
    
    /// <summary>
    /// 生成ドロップデータ
    /// </summary>
    public SocketPuzzleData[] puzzleData;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketProducePuzzleData()
        : base(SocketMessageType.PRODUCE_PUZZLE)
    {
    }
}

/// <summary>
///  ドロップ消去データクラス
/// </summary>
public class SocketConsumePuzzleData : SocketDataCore
{
    /// <summary>
    /// 消去ドロップ数
    /// </summary>
    public int puzzleCount;

    /// <summary>
    /// 消去ドロップデータ
    /// </summary>
    public SocketPuzzlePosData[] consumePuzzle;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketConsumePuzzleData()
        : base(SocketMessageType.CONSUME_PUZZLE)
    {
    }
}

/// <summary>
/// ドロップ連結データクラス
/// </summary>
public class SocketConnectPuzzleData : SocketDataCore
{
    /// <summary>
    /// 連結ドロップ数
    /// </summary>
    public int puzzleCount;

    /// <summary>
    /// 連結ドロップデータ
    /// </summary>
    public SocketPuzzlePosData[] connectPuzzle;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketConnectPuzzleData()
        : base(SocketMessageType.CONNECT_PUZZLE)
    {
    }
}

/// <summary>
/// ドロップ連結キャンセル
/// </summary>
public class SocketConnectCancelData : SocketDataCore
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketConnectCancelData()
        : base(SocketMessageType.CONNECT_CANCEL)
    {
    }
}

/// <summary>
/// ドロップ回復データクラス
/// </summary>
public class SocketHealPuzzleData : SocketDataCore
{
    /// <summary>
    /// 現在のターン
    /// </summary>
    public int turn;

    /// <summary>
    /// 回復値
    /// </summary>
    public BattleTurnAlliesPlan.PlanHealInfomation healInfo;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketHealPuzzleData()
        : base(SocketMessageType.USER_HEAL_PAZZLE)
    {
    }
}

/// <summary>
/// 味方攻撃データクラス
/// </summary>
public class SocketAllyAttackData : SocketDataCore
{
    /// <summary>
    /// 攻撃情報数
    /// </summary>
    public int count;

    /// <summary>
    /// 攻撃ターン
    /// </summary>
    public int turn;

    /// <summary>
    /// 攻撃情報配列
    /// </summary>
    public BattleTurnAlliesPlan.PlanAllyInfomation[] attackInfos;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketAllyAttackData()
        : base(SocketMessageType.ALLY_ATTACK)
    {
    }
}

/// <summary>
/// 敵攻撃データクラス
/// </summary>
public class SocketEnemyAttackData : SocketDataCore
{
    /// <summary>
    /// 攻撃情報数
    /// </summary>
    public int count;

    /// <summary>
    /// 攻撃ターン
    /// </summary>
    public int turn;

    /// <summary>
    /// 攻撃情報配列
    /// </summary>
    public BattleTurnAlliesPlan.PlanEnemyInfomation[] attackInfos;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketEnemyAttackData()
        : base(SocketMessageType.ENEMY_ATTACK)
    {
    }
}

/// <summary>
/// 敵先制攻撃データクラス
/// </summary>
public class SocketEnemyPreemtiveAttackData : SocketDataCore
{
    /// <summary>
    /// 攻撃情報数
    /// </summary>
    public int count;

    /// <summary>
    /// 攻撃ターン
    /// </summary>
    public int turn;

    /// <summary>
    /// 攻撃情報配列
    /// </summary>
    public BattleTurnAlliesPlan.PlanEnemyInfomation[] attackInfos;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketEnemyPreemtiveAttackData()
        : base(SocketMessageType.ENEMY_PREEMTIVE_ATTACK)
    {
    }
}

/// <summary>
/// ドロップの置き換え
/// </summary>
public class SocketChangePuzzleData : SocketDataCore
{
    /// <summary>
    /// ドロップ置き換えの方法
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// スキルによる位置変更
        /// </summary>
        SKILL_CELL_CHANGE,

        /// <summary>
        /// 地雷リセット
        /// </summary>
        MINE_RESET,
    }

    /// <summary>
    /// ドロップ置き換え個数
    /// </summary>
    public int count;

    /// <summary>
    /// モード切り替え
    /// </summary>
    public Mode changeMode;

    /// <summary>
    /// ドロップデータ
    /// </summary>
    public SocketPuzzleData[] puzzleData;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketChangePuzzleData()
        : base(SocketMessageType.CHANGE_PUZZLE)
    {
    }
}


/// <summary>
/// コンティニュー処理
/// </summary>
public class SocketContinueData : SocketDataCore
{
    /// <summary>
    /// 戦闘結果
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// ゲームオーバー
        /// </summary>
        GAMEOVER,

        /// <summary>
        /// コンティニュー
        /// </summary>
        CONTINUE
    }

    /// <summary>
    /// 戦闘結果
    /// </summary>
    public Mode resultMode;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketContinueData()
        : base(SocketMessageType.CONTINUE)
    {
    }
}

/// <summary>
/// ターンスキップデータクラス
/// </summary>
public class SocketTurnSkipData : SocketDataCore
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketTurnSkipData()
        : base(SocketMessageType.TURN_SKIP)
    {
    }

    /// <summary>
    /// ターンスキップの数
    /// </summary>
    public int count;
}

/// <summary>
/// スキル使用で必要なパラメータ
/// </summary>
public class SocketSkillData : SocketDataCore
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketSkillData()
        : base(SocketMessageType.EXECUTE_SKILL)
    {
    }

    /// <summary>
    /// ダメージ回数
    /// </summary>
    public int count;
    /// <summary>
    /// スキルユーザーキャラクタ
    /// </summary>
    public string allyName;
    /// <summary>
    /// ビットフラグ情報
    /// -1～21
    /// </summary>
    public int infoBitFlg;
    /// <summary>
    /// 汎用JSONバッチダメージデータ
    /// </summary>
    public SkillDamageJsonData[] jsonData;
    /// <summary>
    /// javascript内附加情報
    /// </summary>
    public string otherLogicJson;

}

/// <summary>
/// スキルカウンターデータクラス
/// </summary>
public class SocketSkillCounterData : SocketDataCore
{
    /// <summary>
    /// 攻撃情報数
    /// </summary>
    public int count;

    /// <summary>
    /// 攻撃情報配列
    /// </summary>
    public BattleTurnAlliesPlan.PlanEnemyInfomation[] attackInfos;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketSkillCounterData()
        : base(SocketMessageType.SKILL_COUNTER)
    {
    }
}

/// <summary>
/// 血塗れの戦場開始データクラス
/// </summary>
public class SocketStartBloodBurstData : SocketDataCore
{
    /// <summary>
    /// 消費数
    /// </summary>
    public int count;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketStartBloodBurstData()
        : base(SocketMessageType.START_BLOOD_BURST)
    {
    }
}

/// <summary>
/// 血塗れの戦場結果データクラス
/// </summary>
public class SocketResultBloodBurstData : SocketDataCore
{
    /// <summary>
    /// ユーザーID
    /// </summary>
    public string userId;

    /// <summary>
    /// 総攻撃回数
    /// </summary>
    public int totalChain;

    /// <summary>
    /// MAX連撃数
    /// </summary>
    public int biggestChain;

    /// <summary>
    /// 武器種類リスト
    /// </summary>
    public int[] weaponType;

    /// <summary>
    /// 消費数リスト
    /// </summary>
    public int[] consumeCount;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketResultBloodBurstData()
        : base(SocketMessageType.RESULT_BLOOD_BURST)
    {
    }
}

/// <summary>
/// 血塗れの戦場合計ダメージデータクラス
/// </summary>
public class SocketBloodBurstTotalDamageData : SocketDataCore
{
    /// <summary>
    /// 総ダメージ
    /// </summary>
    public int totalDamage;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketBloodBurstTotalDamageData()
        : base(SocketMessageType.RESULT_BLOOD_TOTAL_DAMAGE)
    {
    }
}

/// <summary>
/// エモートデータクラス
/// </summary>
public class SocketEmoteData : SocketDataCore
{
    /// <summary>
    /// ユーザーID
    /// </summary>
    public string userId;

    /// <summary>
    /// コンテンツID
    /// </summary>
    public int iconId;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketEmoteData()
        : base(SocketMessageType.EMOTE)
    {
    }
}

/// <summary>
/// キックデータクラス
/// </summary>
public class SocketKickData : SocketDataCore
{
    /// <summary>
    /// ユーザーID
    /// </summary>
    public string userId;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SocketKickData()
        : base(SocketMessageType.KICK)
    {
    }
}

/// <summary>
/// パズルデータクラス
/// </summary>
public class SocketPuzzleData
{
    /// <summary>
    /// ドロップ位置(行)
    /// </summary>
    public int row;
    
    /// <summary>
    /// ドロップ位置(列)
    /// </summary>
    public int column;
    
    /// <summary>
    /// ドロップ値
    /// </summary>
    public int value;
    
    /// <summary>
    /// ドロップ○○の数値
    /// </summary>
    public int gimmickValue;
    
    /// <summary>
    /// 右の列(盤面左側作成時用必須パラメータ)
    /// </summary>
    public int rightCol;
}

/// <summary>
/// パズル位置データクラス
/// </summary>
public class SocketPuzzlePosData 
{
    /// <summary>
    /// ドロップ位置(行)
    /// </summary>
    public int row;
    
    /// <summary>
    /// ドロップ位置(列)
    /// </summary>
    public int column;
}


/// <summary>
/// ソケットJSON
/// </summary>
public class SkillDamageJsonData
{
    //名前
    public string name;
    //ダメージ値
    public int dp;
    //オーバーキルダメージ値
    public int odp;
    //回避判定
    public bool eev;
    //アグロ値
    public int ahp;
}
