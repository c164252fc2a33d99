/*
 * Builds a battle test scene in the NGUI stage layer and moves its units on request. Inithalize
 * loads one prefab per alliesID entry, one extra target ally and one enemy, and gathers their
 * controllers into allies (target last) and enecon. It then sets up motions, positions, status UI,
 * shadows, trails and weapons through the AlliesController, EnemiesController and BattleController
 * found under UIRoot/Battle. Inithalize must run before the public action methods, because they
 * read allies, motion and enemyShadow. The group attack is a small state machine kept in motion
 * and advanced by the completion callbacks passed to RunToAttack, Attack and BackToIdle.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections;
using UnityEngine;

[System.Serializable]
public class CharObjes : MonoBehaviour
{
    [HideInInspector]
    public AllyController[] allies;
    [HideInInspector]
    public AllyController target;
    [HideInInspector]
    public EnemyController enecon;
    /// <summary>
    /// Prefab folder IDs of the regular allies; SetTrail and CreateUnitShadow also use each ID's
    /// ten-thousands digit as a type index.
    /// </summary>
    public int[] alliesID = { 14031, 24031, 34081, 35021 };
    /// <summary>
    /// ID of the extra ally that fills the last slot of allies and is the only unit TargetAttack
    /// moves.
    /// </summary>
    public int targetID = 11011;
    public int enemyID = 11011;
    /// <summary>
    /// Passed as effectCount in every DamageInformation built for an ally attack.
    /// </summary>
    public int attackCount = 1;
    /// <summary>
    /// Seconds UnitsAttack waits after sending one ally before sending the next.
    /// </summary>
    public float delayTime = 0.4f;

    private GameObject[] alliesObj;
    private GameObject targetObj;
    private GameObject enemyObj;
    private AllyTrailController trail;
    private AlliesController alliesCon;
    private EnemiesController enemiesCon;
    private BattleController battle;
    private GameObject enemyShadow;
    /// <summary>
    /// Per-slot attack state parallel to allies: 0 idle, 1 running to the enemy, 2 attacking, 3
    /// returning; any non-zero entry blocks UnitsAttack, TargetAttack and EnemyAttackStart.
    /// </summary>
    private byte[] motion;

    public void Inithalize()
    {
        const string charaPath = "Assets/Game/Data/characters/";
        const string enemyPath = "Assets/Game/Data/enemies/";

        // One slot more than alliesID so the target ally can sit at the end; with the four default
        // IDs allies has five entries.
        System.Int32 arrayCount = alliesID.Length + 1;
        allies = new AllyController[arrayCount];
        alliesObj = new GameObject[alliesID.Length];

        Transform layer = GameObject.Find("UIRoot/Battle/BottomRight/Stage/MiddleLayer").GetComponent<Transform>();

        alliesCon = GameObject.Find("UIRoot/Battle").GetComponent<AlliesController>();
        enemiesCon = GameObject.Find("UIRoot/Battle").GetComponent<EnemiesController>();
        battle = GameObject.Find("UIRoot/Battle").GetComponent<BattleController>();

        // Loads at most four ally prefabs; each is parented to MiddleLayer and named Ally0, Ally1
        // and so on.
        for (System.Int32 i = 0; i < alliesID.Length && i < 4; ++i)
        {
            GameObject obj = Resources.LoadAssetAtPath<GameObject>(charaPath + alliesID[i] + "/battle/character.prefab");
            alliesObj[i] = NGUIUtils.Instantiate(obj, layer);
            alliesObj[i].name = "Ally" + i;
            ConvertToUI(alliesObj[i], layer);
            obj = null;
        }
        {
            GameObject targetObjLoad = Resources.LoadAssetAtPath<GameObject>(charaPath + targetID + "/battle/character.prefab");
            targetObj = NGUIUtils.Instantiate(targetObjLoad, layer);
            // Named after the next free ally index, so with four allies it becomes Ally4.
            targetObj.name = "Ally" + alliesID.Length;
            ConvertToUI(targetObj, layer);
        }
        {
            GameObject enemyObjLoad = Resources.LoadAssetAtPath<GameObject>(enemyPath + enemyID + "/battle/enemy.prefab");
            enemyObj = NGUIUtils.Instantiate(enemyObjLoad, layer);
            enemyObj.name = "Enemy0";
            ConvertToUI(enemyObj, layer);
        }
        for (int i = 0; i < alliesObj.Length; ++i)
        {
            allies[i] = alliesObj[i].GetComponent<AllyController>(); 
        }
        // The target's controller is both the last allies entry and the target field, so every
        // loop over allies also drives it.
        allies[alliesObj.Length] = targetObj.GetComponent<AllyController>();
        target = targetObj.GetComponent<AllyController>();
        enecon = enemyObj.GetComponent<EnemyController>(); 

        enecon.TestCharacter_InitializeDamageEffectController();

        // motion matches allies one to one and starts all zero, which the attack methods read as
        // every unit idle.
        motion = new byte[allies.Length];
        // Enemy setup creates the enemy shadow that ShowEnemy and HideEnemy switch.
        InitializeCharacter();
        InitializeEnemy();
    }

    /// <summary>
    /// Runs the ally setup steps in a fixed order, starting with registering the units with
    /// alliesCon.
    /// </summary>
    public void InitializeCharacter()
    {
        InitializeUnits();
        InitializeMotions();
        InitializeUnitPosition();
        InitializeUnitStatus();
        CreateUnitShadow();
        SetTrail();
        InitializeWeaponse();
    }
    

    /// <summary>
    /// Puts go on the layer's render layer and under layer in the hierarchy; when target is given
    /// it also attaches or reuses a BattlePositionFollower and sets it to follow target.
    /// </summary>
    private void ConvertToUI(GameObject go, Transform layer, Transform target = null)
    {
        go.layer = layer.gameObject.layer;
        Transform t = go.transform;
        t.parent = layer;

        if (null != target)
        {
            var follower = go.GetComponent<BattlePositionFollower>();
            if (null == follower)
                follower = go.AddComponent<BattlePositionFollower>();

            follower.Setup(target, true, true);
        }
    }

    private void InitializeUnits()
    {
        alliesCon.TestCharacter_InitializeUnits(allies);
    }

    private void InitializeUnitPosition()
    {
        for (int i = 0; i < allies.Length; i++)
        {
            // The position group is picked by team size (five allies use teamPositionGroup[4]) and
            // each ally takes the idle position of its own slot; number -1 leaves only the fixed
            // 650-pixel shift.
            allies[i].IdlePos = GetFieldPositionForBattle(alliesCon.teamPositionGroup[allies.Length - 1].idlePos[i], -1);
            allies[i].StayFixedAt(allies[i].IdlePos);
        }

        EnemiesController enemies = GameObject.Find("UIRoot/Battle").GetComponent<EnemiesController>();
        
        // The enemy always uses the first slot of the first enemy position group.
        this.enecon.IdlePos = GetFieldPositionForBattle(enemies.teamPositionGroup[0].idlePos[0], -1);
        // NOTE: 本来はエネミーだけStayFixedAtを呼ぶ必要はないけども
        this.enecon.StayFixedAt(this.enecon.IdlePos);
    }

    /// <summary>
    /// アタッカーの位置取得
    /// </summary>
    /// <param name="pos">バトルの基本ポジション</param>
    /// <param name="number">ポジ番目</param>
    private Vector2 GetFieldPositionForBattle(BattleController.Position pos, int number)
    {
        // Maps a relative-plus-pixel position onto a 640 by 225 field, then moves x left by 640
        // per (number + 1) and a further 650. For relative (0.5, 0.5), zero pixel offset and
        // number -1, x is 320 - 650 = -330 and y is Mathf.Round(112.5) = 112.
        const int X_SCREEN_SIZE = 640;
        const int Y_SCREEN_SIZE = 225;

        Vector2 result = Vector2.zero;

        result.x = Mathf.Round(Mathf.Lerp(0, X_SCREEN_SIZE, pos.relative.x) + pos.pixel.x);
        result.y = Mathf.Round(Mathf.Lerp(0, Y_SCREEN_SIZE, pos.relative.y) + pos.pixel.y);

        result.x -= X_SCREEN_SIZE * (number + 1);
        result.x -= 650;

        return result;
    }

    private void SetTrail()
    {
        // Each call adds a new AllyTrailController to UIRoot/Battle.
        trail = GameObject.Find("UIRoot/Battle").AddComponent<AllyTrailController>();

        for (int i = 0; i < allies.Length; i++)
        {
            float id = 0.0f;

            // Slots past the end of alliesID belong to the target ally.
            if (i >= alliesID.Length)
                id = targetID;
            else
                id = alliesID[i];

            // The integer part of ID/10000 picks the trail config: 14031 gives 1, 35021 gives 3,
            // and the target ID 11011 gives 1.
            id = id / 10000;
            id = Mathf.Floor(id);

            allies[i].InitializeTrail(alliesCon.trailLineConfigs[(int)id]);
        }
    }

    /// <summary>
    /// Loads each ally's three effect sets first, then builds weapons for all allies, then the
    /// shared unit effect.
    /// </summary>
    private void InitializeWeaponse()
    {
        for (int i = 0; i < allies.Length; i++)
        {
            alliesCon.TestCharacter_LoadEffects(allies[i].Effects);
            alliesCon.TestCharacter_LoadEffects(allies[i].LetterEffects);
            alliesCon.TestCharacter_LoadEffects(allies[i].SkillLetterEffects);
        }

        for (int i = 0; i < allies.Length; ++i)
        {
            allies[i].TestCharacter_InitializeWeapons(alliesCon);
        }

        alliesCon.TestCharacter_InitializeUnitEffect();
    }

    private void InitializeMotions()
    {
        for (int i = 0; i < allies.Length; i++)
        {
            allies[i].FixMotions(alliesCon);
        }
        enecon.FixMotions(enemiesCon);
    }
    
    private void InitializeUnitStatus()
    {
        // One AllyStatus prefab is loaded once and given to every ally to build its status UI.
        GameObject obj = Resources.LoadAssetAtPath<GameObject>("Assets/Game/Quest/Battle/Prefabs/AllyStatus.prefab");

        for (int i = 0; i < allies.Length; i++)
        {
            allies[i].TestCharacter_CreateStatusUI(battle, obj);
        }
    }

    private void CreateUnitShadow()
    {
        for (int i = 0; i < allies.Length; ++i)
        {
            string obj = allies[i].name + "Shadow";
            float id = 0.0f;

            if (i >= alliesID.Length)
                id = targetID;
            else
                id = alliesID[i];

            id = id / 10000;
            id = Mathf.Floor(id);

            // The shadow panel name uses the same ten-thousands digit as the trail; 24031 gives
            // panel2.
            string panelType = "panel" + id;
            Transform parent = allies[i].transform.FindChild("Base/Shadow");

            this.battle.UI.CreateUnitShadow(obj, panelType, parent);
        }
    }

    public void InitializeEnemy()
    {
        GameObject obj = Resources.LoadAssetAtPath<GameObject>("Assets/Game/Quest/Battle/Prefabs/EnemyStatus.prefab");

        this.enecon.TetsCharacter_Create();
        this.enecon.TestCharacter_CreateStatusUI(this.battle, obj);

        this.CreateEnemyShadow();
    }

    private void CreateEnemyShadow()
    {
        string obj = this.enecon.name + "Shadow";
        Transform parent = this.enecon.transform.FindChild("Base/Shadow");

        // Stored in enemyShadow so HideEnemy and ShowEnemy can switch it.
        this.enemyShadow = this.battle.UI.CreateUnitShadow(obj, "shadow", parent);
    }

    public void UnitsAttackStart()
    {
        StartCoroutine(UnitsAttack());
    }

    /// <summary>
    /// Sends the allies one after another at delayTime intervals, but only when every slot is idle
    /// and the enemy is active; each ally gets motion 1 and calls OnUnitsMoveComplete on arrival.
    /// With five allies and 0.4 s, the last one starts 1.6 s after the first.
    /// </summary>
    private IEnumerator UnitsAttack()
    {
        bool flg = false; 

        for (int i = 0; i < motion.Length; ++i)
        {
            if (0 != motion[i])
            {
                flg = true;
                break;
            }   
        }

        // A hidden enemy, as after WinPoseStart, also cancels the run.
        if(false == this.enemyObj.activeInHierarchy)
            flg = true;

        int count = 0;
        while (false == flg)
        {
            allies[count].RunToAttack(this.enecon, 0.1f, OnUnitsMoveComplete);
            motion[count] = 1;
            ++count;

            if (count == motion.Length)
                flg = true;

            yield return new WaitForSeconds(this.delayTime);
        }

        yield break;
    }

    /// <summary>
    /// Runs on each arrival and switches every slot still at 1 to attacking, not just the ally that
    /// arrived; slots at 2 or 3 are left as they are.
    /// </summary>
    private void OnUnitsMoveComplete()
    {
        BattleController.DamageInformation dmgInfo = new BattleController.DamageInformation();
        dmgInfo.enemy = this.enecon;
        dmgInfo.damageCount = 1;
        dmgInfo.effectCount = this.attackCount;

        for (int i = 0; i < motion.Length; ++i)
        {
            if (1 == motion[i])
            {
                motion[i] = 2;

                // Each hit is applied with the lowest-indexed ally whose slot is at 2 or 3 as the
                // attacker.
                allies[i].Attack(this.enecon, 1, (WeaponController weapon) =>
                {
                    for (int j = 0; j < motion.Length; ++j)
                    {
                        if (2 == motion[j] || 3 == motion[j])
                        {
                            enecon.OnDamaged(battle, allies[j], weapon, dmgInfo, null);
                            break;
                        }
                    }
                }, OnUnitsAttackComplete);
            }
        }
    }

    /// <summary>
    /// Called when an attack finishes; every slot at 2 heads back to idle and moves to 3.
    /// </summary>
    private void OnUnitsAttackComplete()
    {
        for (int i = 0; i < motion.Length; ++i)
        {
            if (2 == motion[i])
            {
                allies[i].BackToIdle(false, OnUnitsBackToIdle, false);
                motion[i] = 3;
            }
        }
    }

    /// <summary>
    /// Each return to idle shows the enemy again and resets all slots at 3 to 0, which reopens the
    /// attack methods.
    /// </summary>
    private void OnUnitsBackToIdle()
    {
        ShowEnemy();

        for (int i = 0; i < allies.Length; ++i)
        {
            if (3 == motion[i])
                motion[i] = 0;
        }
    }

    /// <summary>
    /// Moves only the target ally and never writes motion, so it checks only that every slot is
    /// idle and the enemy is active.
    /// </summary>
    public void TargetAttack()
    {
        for (int i = 0; i < motion.Length; ++i)
        {
            if (0 != motion[i])
                return;
        }

        if (false == this.enemyObj.activeInHierarchy)
            return;

        target.RunToAttack(this.enecon, 0.1f, OnTargetMoveComplete);
    }

    private void OnTargetMoveComplete()
    {
        BattleController.DamageInformation dmgInfo = new BattleController.DamageInformation();
        dmgInfo.enemy = this.enecon;
        dmgInfo.damageCount = 1;
        dmgInfo.effectCount = this.attackCount;

        target.Attack(this.enecon, 1, (WeaponController weapon) =>
        {
            this.enecon.OnDamaged(battle, target, weapon, dmgInfo, null);
        }, OnTargetAttackComplete);
    }

    private void OnTargetAttackComplete()
    {
        // Returns the target to idle with no completion callback.
        target.BackToIdle(false, null, false);
    }

    /// <summary>
    /// Shows the enemy and runs every ally back to its stored IdlePos.
    /// </summary>
    public void WalkStart()
    {
        ShowEnemy();

        for (int i = 0; i < allies.Length; ++i)
        {
            allies[i].RunTo(allies[i].IdlePos, 0.2f);
        }
    }

    public void IdleStart()
    {
        ShowEnemy();

        for (int i = 0; i < allies.Length; ++i)
        {
            allies[i].StayIdle();
        }
    }

    public void DamageStart()
    {
        ShowEnemy();

        for (int i = 0; i < allies.Length; i++)
        {
            // Each knockback calls IdleStart when done, which shows the enemy again and puts every
            // ally back to idle.
            allies[i].KnockBack(IdleStart);
        }
    }

    public void DeadStart()
    {
        ShowEnemy();

        for (int i = 0; i < allies.Length; ++i)
        {
            allies[i].Die(null);
        }
    }

    /// <summary>
    /// Hiding the enemy also blocks UnitsAttack, TargetAttack and EnemyAttackStart until a method
    /// that calls ShowEnemy runs.
    /// </summary>
    public void WinPoseStart()
    {
        HideEnemy();

        BattleController.Position pos = new BattleController.Position();       // 搭列時専用で使用
        pos.relative = new Vector2(0.5f, 0.5f);
        pos.pixel = new Vector2(0, 0);

        // Allies are spaced margine apart around the field's middle. With number 0 the base x is
        // 320 - 640 - 650 = -970, and the +650 below makes it -320. With five allies width is
        // 2·margine, so slot 0 lands 2·margine left of -320 and slot 4 lands 2·margine right of
        // it.
        float margine = this.alliesCon.winPoseOffset, width = (allies.Length - 1) * (margine * 0.5f);

        for (int i = 0; i < allies.Length; ++i)
        {
            Vector2 targetPos = GetFieldPositionForBattle(pos, 0); // リザルトポーズの想定が4人分なので4人分同じ座標に入れる
            targetPos.x -= margine * (allies.Length - (i + 1)) - width;
            targetPos.x += 650;  // 強制的に逆走指せる

            allies[i].WinPose(targetPos, null);
        }
    }

    /// <summary>
    /// The enemy attacks only when it is visible and every ally slot is idle; its hit inflicts
    /// damage through alliesCon, plays the damage sound and knocks the allies back with an empty
    /// callback.
    /// </summary>
    public void EnemyAttackStart()
    {
        if (false == this.enemyObj.activeInHierarchy)
            return;

        for (int i = 0; i < this.motion.Length; ++i)
        {
            if (0 != this.motion[i])
                return;
        }

        this.enecon.Attack(this.enemiesCon, () =>
        {
            this.alliesCon.InflictDamage(0);
            this.enemiesCon.PlayDamageSound();
            this.alliesCon.KnockBack(() => { });
        }, null);
    }

    /// <summary>
    /// The enemy object, its status UI and its shadow are always switched together.
    /// </summary>
    private void HideEnemy()
    {
        this.enemyObj.SetActive(false);
        this.enecon.UIStatus.gameObject.SetActive(false);
        this.enemyShadow.SetActive(false);
    }

    private void ShowEnemy()
    {
        this.enemyObj.gameObject.SetActive(true);
        this.enecon.UIStatus.gameObject.SetActive(true);
        this.enemyShadow.SetActive(true);
    }
}
