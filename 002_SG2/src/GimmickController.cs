/*
 * Runs the mine gimmick on the puzzle board during a quest battle. Initialize caches the quest and
 * battle, maps the Mine weapon type to its handler and asks the resource loader for the "gimmick"
 * prefab. The loader's callback instantiates that prefab, keeps its asset container and registers
 * pooled effect prefabs. DidActiveGimmick runs the handler for a gimmick type and returns whether
 * the normal turn may go on; the mine handler can also set a wait time that WaitGimmickTime counts
 * down. removeGimmickOnPuzzle turns mine cells into random cell types on the single-player or
 * master side and sends the chosen indices, which recvGimmickRemove applies on the other clients.
 */
using UnityEngine;
using System;
using Holoville.HOTween.Core;
using System.Collections;
using System.Collections.Generic;
using SG2;

// ギミックスキルのロジックとか諸々ここに。
public class GimmickController : MonoBehaviour
{
    /// <summary>
    /// A handler returns false when the normal turn must not continue; the mine handler does this
    /// when the allies die and no recovery saves them.
    /// </summary>
    public delegate bool ActiveGimmickHandler(SG2.WeaponType gimmmick_type, Puzzle.CellList cells);

    /// <summary>
    /// This array and changeEffect are parallel. One random index picks both the new cell type and
    /// the matching removal effect, and that index is what travels over the network, so both arrays
    /// must keep the same length and order.
    /// </summary>
    private int[] changeCellTypeList = new int[] {
        1,
        2,
        3
    };

    private GimmickEffectData.KIND[] changeEffect = new GimmickEffectData.KIND[] {
        GimmickEffectData.KIND.REMOVE_GIMMICK_R,
        GimmickEffectData.KIND.REMOVE_GIMMICK_G,
        GimmickEffectData.KIND.REMOVE_GIMMICK_B
    };

    /// <summary>
    /// Initialize registers only Mine, so DidActiveGimmick finds no handler for any other type and
    /// returns true.
    /// </summary>
    protected Dictionary<SG2.WeaponType, ActiveGimmickHandler> gimmickLogics;

    protected GimmickAssetContainer _gimmickAssets;
    public GimmickAssetContainer GimmickAssets { get { return _gimmickAssets; } }
    private QuestController _quest;
    private BattleController _battle;
    /// <summary>
    /// DidActiveGimmick resets this to 0 each time, the mine handler raises it to 0.2 when
    /// abilities boot, and WaitGimmickTime counts it down per frame.
    /// </summary>
    private float gimmickWaitTime = 0f;

    // Initialize
    public void Initialize()
    {
        // QuestController.Instance and its battle must already exist, because callBackGimmick and
        // the mine handler read these cached references later.
        _quest = QuestController.Instance;
        _battle = _quest.battle;

        gimmickLogics = new Dictionary<SG2.WeaponType, ActiveGimmickHandler>();
        gimmickLogics.Add(SG2.WeaponType.Mine, gimmickLogicMine);

        // Loading finishes through callBackGimmick; until that succeeds, _gimmickAssets stays null
        // and EmitParticle and PlaySimpleSE return null.
        ResourceLoader.Instance.LoadResources(new string[] { "gimmick" }, ResourceLoader.ResourceKind.Puzzle, callBackGimmick);
    }

    public void callBackGimmick(bool b)
    {
        GameObject res = ResourceLoader.Instance.GetResourcePrefab("gimmick", ResourceLoader.ResourceKind.Puzzle);   // リソース探して
        // Each failed step logs and returns, so no effect pools get registered and _gimmickAssets
        // stays null when the component is missing.
        if (res == null)
        {
            Dbg.Error("callBackGimmick GetResourcePrefab is NULL");
            return;
        }

        GameObject GimmickResouce = ((GameObject)GameObject.Instantiate(res));
        if (GimmickResouce == null)
        {
            Dbg.Error("callBackGimmick GimmickResouce is NULL");
            return;
        }
        _gimmickAssets = GimmickResouce.gameObject.GetComponent<GimmickAssetContainer>();
        if (_gimmickAssets == null)
        {
            Dbg.Error("callBackGimmick GimmickResouce Component is NULL");
            return;
        }

        ObjectPool objectPool = ObjectPool.Instance;
        Transform _parentTransform = _quest.battle.UI.TopLayer;
        ObjectPool.InstantiateHandler _instanceFunc = BattleUIController.CreateParticleInstantiator(_parentTransform, false);
        ObjectPool.RecycleHandler _recycleFunc = BattleUIController.CreateParticleRecycler();

        // The two numbers are the pool's initial and maximum instance counts: up to 16 for mine
        // setup and bomb, 1 for the big bomb, 5 for each buff bomb and 33 for each removal colour.
        _registPoolGimmickEffects(objectPool, _gimmickAssets.GetEffectObject(GimmickEffectData.KIND.MINE_SETUP), 1, 16, _instanceFunc, _recycleFunc);
        _registPoolGimmickEffects(objectPool, _gimmickAssets.GetEffectObject(GimmickEffectData.KIND.MINE_BOMB), 1, 16, _instanceFunc, _recycleFunc);
        _registPoolGimmickEffects(objectPool, _gimmickAssets.GetEffectObject(GimmickEffectData.KIND.MINE_BOMB_BIG), 1, 1, _instanceFunc, _recycleFunc);
        _registPoolGimmickEffects(objectPool, _gimmickAssets.GetEffectObject(GimmickEffectData.KIND.BUFF_BOMB1), 1, 5, _instanceFunc, _recycleFunc);
        _registPoolGimmickEffects(objectPool, _gimmickAssets.GetEffectObject(GimmickEffectData.KIND.BUFF_BOMB2), 1, 5, _instanceFunc, _recycleFunc);
        _registPoolGimmickEffects(objectPool, _gimmickAssets.GetEffectObject(GimmickEffectData.KIND.REMOVE_GIMMICK_R), 1, 33, _instanceFunc, _recycleFunc);
        _registPoolGimmickEffects(objectPool, _gimmickAssets.GetEffectObject(GimmickEffectData.KIND.REMOVE_GIMMICK_G), 1, 33, _instanceFunc, _recycleFunc);
        _registPoolGimmickEffects(objectPool, _gimmickAssets.GetEffectObject(GimmickEffectData.KIND.REMOVE_GIMMICK_B), 1, 33, _instanceFunc, _recycleFunc);
    }

    void _registPoolGimmickEffects(ObjectPool pool, GameObject prefab, int count, int max, ObjectPool.InstantiateHandler instantiator = null, ObjectPool.RecycleHandler recycler = null)
    {
        // A missing effect prefab is skipped without a log, so the remaining pools still register.
        if (prefab == null)
        {
            return;
        }
        pool.Register(prefab, count, max, instantiator, recycler);
    }

    // パズル上のギミック機雷を消すやつ。
    public void removeGimmickOnPuzzle()
    {
        // In multiplayer only the master picks the random types; other clients return here and
        // wait for recvGimmickRemove.
        if (_quest.IsMultiplayer && !_quest.gameRoomManager.IsMaster)
        {
            return;
        }
        Puzzle.Cell[] cells = _quest.puzzle.FindCells((int)SG2.WeaponType.Mine);

        var listData = new SocketChangePuzzleData();
        listData.count = cells.Length;
        listData.changeMode = SocketChangePuzzleData.Mode.MINE_RESET;
        // The array is sized to all mine cells. When a cell has no UI cell, its slot stays null
        // and count still reports the full length; recvGimmickRemove skips null entries.
        listData.puzzleData = new SocketPuzzleData[listData.count];
        int n = 0;
        foreach (Puzzle.Cell cell in cells) {
            UIPuzzleCell pcell = _quest.puzzle.GetPuzzleCellAt(cell.Row, cell.Column);
            if (pcell == null) {
                continue;
            }

            // The integer Range excludes its upper bound, giving 0, 1 or 2; for example, rand 1
            // gives cell type 2 and REMOVE_GIMMICK_G.
            int rand = UnityEngine.Random.Range(0, this.changeCellTypeList.Length);
            pcell.CellTypeChange(this.changeCellTypeList[rand]);
            this._emitRemoveParticle(pcell, this.changeEffect[rand]);

            listData.puzzleData[n] = new SocketPuzzleData();
            listData.puzzleData[n].column = cell.Column;
            listData.puzzleData[n].row = cell.Row;
            // The index, not the cell type, is sent, and the receiver maps it back through the
            // same two arrays.
            listData.puzzleData[n].value = rand;
            listData.puzzleData[n].gimmickValue = 0;
            n++;
        }

        // Only the master sends; in single player the change stays local.
        if (_quest.IsMultiplayer && _quest.gameRoomManager.IsMaster)
        {
            _quest.gameRoomManager.SendChangeCell(listData);
        }
    }

    public void recvGimmickRemove(SocketChangePuzzleData socketData) {
        // Remote data is checked step by step: an empty or null list stops the method, while null
        // entries, indices outside either array (for example 3) and positions with no UI cell are
        // skipped one by one.
        if (socketData.count <= 0) {
            return;
        }
        if (socketData.puzzleData == null) {
            return;
        }
        foreach (SocketPuzzleData data in socketData.puzzleData) {
            if (data == null) {
                continue;
            }
            if (data.value < 0 || data.value >= this.changeCellTypeList.Length || data.value >= this.changeEffect.Length) {
                continue;
            }
            UIPuzzleCell pcell = _quest.puzzle.GetPuzzleCellAt(data.row, data.column);
            if (pcell == null) {
                continue;
            }

            pcell.CellTypeChange(this.changeCellTypeList[data.value]);
            this._emitRemoveParticle(pcell, this.changeEffect[data.value]);
        }
    }

    private void _emitRemoveParticle(UIPuzzleCell pcell, GimmickEffectData.KIND effectKind) {
        // The removal effect goes to the cell's world position with z set to -2, and nothing
        // happens if no particle is returned.
        ParticleController newparticle = BattleUIController.InstantiateGimmickParticle(_gimmickAssets, effectKind, true);
        if (newparticle != null) {
            Vector3 pos = pcell.transform.position;
            newparticle.transform.localScale = Vector3.one;
            pos.z = -2f;
            newparticle.transform.position = pos;
        }
    }

    // 機雷が発動したときに実行される。
    protected bool gimmickLogicMine(SG2.WeaponType gimmmick_type, Puzzle.CellList cells)
    {
        // An empty cell list returns true before any shake, knockback or damage.
        if (cells.Count <= 0) return true;

        bool ret = true;

        _battle.UI.Shake(0.5f, 45.0F, 5.0f);

        _battle.Allies.KnockBack(() => { });

        // Average of gimmick information
        int gimmickValue_Avg = 0;
        foreach (Puzzle.Cell cell in cells)
        {
            gimmickValue_Avg += cell.GimmickValue;
            cell.GimmickValue = 0;
        }
        // Integer division truncates the average, which is then multiplied back by the cell count;
        // for example, gimmick values 10 and 11 give a sum of 21, an average of 10 and a parameter
        // of 20.
        gimmickValue_Avg /= cells.Count;

        int minus_hp_param = gimmickValue_Avg * cells.Count;

        // 味方全員にダメージ。ダメージ軽減とか地雷無効とかは、 InflictDamage 内でやってるので大丈夫。
        int count = _battle.Allies.Units.Length;

        // Allies with these abilities are left out of the damage multiplier below.
        List<QuestAbility> listAbility_Footwork = _battle.Allies.GetAbilities("footwork");
        List<QuestAbility> listAbility_MineSwp = _battle.Allies.GetAbilities("mine_sweeper");

        // When any such ability exists, the ability-boot coroutine starts and the 0.2 second wait
        // lets WaitGimmickTime hold the flow for it.
        if (listAbility_MineSwp.Count + listAbility_Footwork.Count > 0)
        {
            StartCoroutine(_quest.AbilityBoot());
            gimmickWaitTime = 0.2f;
        }

        if (listAbility_MineSwp.Count > 0)
        {
            // Each mine_sweeper holder reduces the count. The same ally's footwork entry is then
            // removed so that no ally is subtracted twice; the break right after Remove ends the
            // inner loop before the list is enumerated again.
            count -= listAbility_MineSwp.Count;
            QuestAbilityParam paramAbility = new QuestAbilityParam();
            // Both abilities receive the number of exploded cells as effectValue1.
            paramAbility.effectValue1 = cells.Count;
            foreach (QuestAbility tQuestAbility in listAbility_MineSwp)
            {
                tQuestAbility.Active(paramAbility);
                foreach (QuestAbility tQA in listAbility_Footwork)
                {
                    if (tQuestAbility.Ally.Equals(tQA.Ally))
                    {
                        listAbility_Footwork.Remove(tQA);
                        break;
                    }
                }
            }
        }

        if (listAbility_Footwork.Count > 0)
        {
            count -= listAbility_Footwork.Count;
            QuestAbilityParam paramAbility = new QuestAbilityParam();
            paramAbility.effectValue1 = cells.Count;
            foreach (QuestAbility tQuestAbility in listAbility_Footwork)
            {
                tQuestAbility.Active(paramAbility);
            }
        }

        // The count is clamped so that it never goes negative.
        if (count <= 0)
        {
            count = 0;
        }

        // Damage is the parameter times the unprotected allies; for example, an average of 10 over
        // 3 cells gives 30, and 4 allies minus 1 sweeper gives 90.
        uint damage = (uint)(minus_hp_param * count);
        _battle.Allies.InflictDamage(damage);
        _battle.Allies.OnDamageInflicted(_battle, damage);

        // パーティクル
        Vector3 pos = _battle.Allies.GetAlliesAvaragePosition();
        pos.x -= 0.25f; // パーティクルがずれてるので補正
        pos.y -= 0.25f;
        pos.z = -2;
        EmitParticle(GimmickEffectData.KIND.MINE_BOMB_BIG, pos);

        // SE
        PlaySimpleSE(GimmickSoundData.KIND.MINE_BOMB_BIG);

        // 無敵演出
        if (!_battle.Allies.IsAlive)
        {
            // ZeroHitPointsRecovery decides survival. If it saves the party, the turn-start hit
            // points are set to the current hit points.
            bool invincible = _battle.Allies.ZeroHitPointsRecovery(_battle, null);
            if (!invincible)
            {
                ret = false; // 地雷で死んだので、通常ターンは進めないでリザルト画面へ
            }
            else
            {

                _battle.Allies.TurnAtStartHitPoints = _battle.Allies.HitPoints;
            }
        }

        // The method returns true unless the allies died and were not recovered.
        return ret;
    }

    // ギミック発動ちぇっく
    public bool DidActiveGimmick(SG2.WeaponType gimmmick_type, Puzzle.CellList cells)
    {
        // Defaults to true so that unregistered gimmick types let the turn continue.
        bool map_continue_f = true;

        // The wait is reset before the handler runs, so time left from a previous gimmick never
        // carries over.
        gimmickWaitTime = 0f;
        if (gimmickLogics.ContainsKey(gimmmick_type))
        {
            map_continue_f = gimmickLogics[gimmmick_type].Invoke(gimmmick_type, cells);
        }

        return map_continue_f;
    }

    public IEnumerator WaitGimmickTime()
    {
        // The loop yields one frame at a time until the accumulated frame time uses up the wait;
        // 0.2 seconds at 60 frames per second takes about 12 frames.
        while (gimmickWaitTime > 0)
        {
            gimmickWaitTime -= Time.deltaTime;
            yield return null;
        }
    }

    // パーティクル生成
    public ParticleController EmitParticle(GimmickEffectData.KIND effect_kind, Vector3 pos)
    {
        if (_gimmickAssets == null)
        {
            return null;
        }

        ParticleController newparticle = BattleUIController.InstantiateGimmickParticle(_gimmickAssets, effect_kind, true);
        if (newparticle != null)
        {
            newparticle.transform.localScale = Vector3.one;
            newparticle.transform.position = pos;
            Vector3 local_pos = newparticle.transform.localPosition;
            newparticle.transform.localPosition = local_pos;
        }

        return newparticle;
    }

    // SE
    public AudioSound PlaySimpleSE(GimmickSoundData.KIND sound_kind)
    {
        if (_gimmickAssets == null)
        {
            return null;
        }
        // Returns null when the kind has no sound or playback returns none; otherwise it returns
        // the playing sound's handle.
        SimpleSE se = _gimmickAssets.GetSimpleSE(sound_kind);

        AudioSound playedSE = null;

        if (se != null)
        {
            playedSE = SimpleSE.Play(se);
        }
        return playedSE;
    }
}
