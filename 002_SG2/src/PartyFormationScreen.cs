/*
 * Drives the party formation screen. One slider page is built per party, each with a thumbnail and
 * an info row per slot. Tapping a slot pushes a list screen, and its choice comes back through
 * static fields read in PopContext. A returned choice either clears a slot (Undo) or swaps proxies
 * within the shown party (SwitchCharacters), and the stat labels are then redrawn from the party's
 * current and previous values. The party ids and index captured at setup are the baseline in
 * Close, which either closes at once or sends the new formation to the server and closes on
 * success. Slot 0 of each party is treated as the leader, which Undo refuses to clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SG2;

/// <summary>
/// 編成画面
/// </summary>
public class PartyFormationScreen : PartyBaseScreen
{
    //**************************************************
    // Const Static member
    //**************************************************
    private const float TapPriorityThumbnail  = -7f;
    /// <summary>
    /// Collider centre depths: thumbnails get -7 and the info rows parented under them get -3, so
    /// the two tap areas on a slot sit at different z.
    /// </summary>
    private const float TapPriorityBackground = -3f;

    //**************************************************
    // Public member
    //**************************************************
    public Transform partyCharacters;

    //**************************************************
    // Protected member
    //**************************************************
    /// <summary>
    /// 編成用のスライダー
    /// </summary>
    protected PartySlider slider;

    /// <summary>
    /// パーティ編集前のパーティID
    /// </summary>
    protected UserPartyData _initialPartyIds;
    /// <summary>
    /// パーティ編集前のパーティインデックス
    /// </summary>
    protected uint          _initialPartyIndex;

    /// <summary>
    /// 全パーティ
    /// </summary>
    protected Parties _allParty;
    /// <summary>
    /// 現在表示中のパーティ
    /// </summary>
    protected Party   _curParty;

    /// <summary>
    /// ボックスからキャラ選択中か
    /// </summary>
    public static bool SelectFromBoxFlag = false;
    /// <summary>
    /// 選択されたデッキのキャラ
    /// </summary>
    public static CharacterThumb SelectedDeckCharacterThumb = null;
    /// <summary>
    /// 選択されたデッキのキャラを取り消すか
    /// </summary>
    public static bool UndoRequestFlag = false;
    /// <summary>
    /// 選択されたボックスのキャラ
    /// </summary>
    public static CharacterThumb SelectedBoxCharacterThumb = null;
    /// <summary>
    /// 選択されたボックスのキャラのプロキシ(外す場合はnull)
    /// </summary>
    public static UserCharacterProxy SelectedBoxCharacterProxy = null;


    /// <summary>
    /// パーティ名
    /// </summary>
    public I18n.LocalizableBase partyLabel;

    /// <summary>
    /// パーティHPのパラメータラベル
    /// </summary>
    public I18n.LocalizableBase hpParameterLabel;

    /// <summary>
    /// パーティ回復力のパラベータラベル
    /// </summary>
    public I18n.LocalizableBase recoveryParameterLabel;

    /// <summary>
    /// 4つの攻撃力の表示用ラベル
    /// </summary>
    public I18n.LocalizableBase[] attackParametersLabel;

    /// <summary>
    /// パーティ総コストのパラベータラベル
    /// </summary>
    public I18n.LocalizableBase totalCostLabel;

    /// <summary>
    /// キャラプロファイルを表示するプレハブ
    /// </summary>
    public GameObject slotsPrefab;

    /// <summary>
    /// キャラ情報行を表示するプレハブ
    /// </summary>
    public GameObject charaRowPrefab;

    /// <summary>
    /// 編成リストの中身、これをスクロールバー対応にする。
    /// </summary>
    public GameObject partyFormationListContentsPrefab;

    //**************************************************
    // Public Member Functions
    //**************************************************
    public override void Close()
    {
        // 再描画されてしまうので
        // Betweenでリスナー負けしないように先に対策。
        if (slider != null)
        {
            // Clearing the callback first means a slider index change while closing no longer
            // reaches SetPartyCharacters, which would rewrite _curParty and the labels.
            slider.OnDidChangeIndexDelegate = null;
        }

        // Flattened ids of every party, compared slot by slot with the list captured at the end of
        // InitializePartyCharacters; a swap inside any party, not just the shown one, counts as a
        // change.
        UserPartyData partyIds = GetPartyCharacterIds();
        uint partyIndex = _allParty.CurrentIndex;

        // パーティを変更していないならそのまま閉じる
        if (CollectionUtils.ListsAreEqual(_initialPartyIds, partyIds)
            && partyIndex == _initialPartyIndex)
        {
            // Nothing to send, so the screen closes at once; in the changed case SyncFormation
            // calls TerminateClose only from its success callback.
            TerminateClose();
            return;
        }

        // パーティを同期した後に閉じる
        SyncFormation(partyIds, partyIndex);
    }

    /// <summary>
    /// 画面を初期化(パーティインデックス)
    /// </summary>
    /// <param name="initialPartyIndex"></param>
    public void InitializePartyIndex(uint initialPartyIndex = UInt32.MaxValue)
    {
        // Stored so InitializePartyCharacters can pick the page to open; the default
        // UInt32.MaxValue is never below MaxParties, so it falls back to the user's stored current
        // party.
        _initialPartyIndex = initialPartyIndex;
        base.Instantiate();
    }

    /// <summary>
    /// 画面を初期化(標準)
    /// </summary>
    public override void Instantiate()
    {
    }

    /// <summary>
    /// 画面を初期化(レイアウト)
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        InitializePartyCharacters();
        UpdateParameters();
    }

    /// <summary>
    /// ボックス初期化
    /// </summary>
    protected override void InitializeBox()
    {
        // The box starts by prioritising the user's stored current party; UpdateSortCharacters
        // later moves this to whichever page the slider shows.
        _priorityPartyIndex = (int)_userParty.CurrentPartyIndex;
    }

    /// <summary>
    /// ボックスに並ぶキャラプロキシのインデックスリストを取得
    /// </summary>
    /// <returns></returns>
    protected override IList<UserCharacterProxy> CreateProxies()
    {
        UserCharacterProxy rs_null = null; //解除用のnull
        // Entry 0 is the null removal choice, so a character's position in this list is its
        // Formation index plus one.
        List<UserCharacterProxy> boxIndexList = new List<UserCharacterProxy>
        {
            rs_null
        };
        boxIndexList.AddRange(_userDeck.Formation);  // キャラリスト
        return boxIndexList;
    }

    /// <summary>
    /// 必要なアクションを登録
    /// </summary>
    protected override void InitializeActions()
    {
        base.InitializeActions();
    }

    /// <summary>
    /// 全パーティのスライダーを作成
    /// </summary>
    protected void InitializePartyCharacters()
    {
        // One Party per possible party; each also gets a slider cell below, in the same order, so
        // cell i and _allParty.parties[i] describe the same party.
        _allParty = new Parties(_userParty.MaxParties);

        slider = partyCharacters.gameObject.GetComponent<PartySlider>();
        // Wired before the cells are created so later page changes reach SetPartyCharacters.
        slider.OnDidChangeIndexDelegate = SetPartyCharacters;

        for (int i = 0; i < _allParty.Length; i++)
        {
            GameObject createdSlots = slider.CreateCell(slotsPrefab, backgroundSprite);
            Party party = new Party(_userParty.PartySize);
            // Must hold at least PartySize entries, since proxies[j] is read for every slot.
            List<UserCharacterProxy> proxies = _userParty.GetParty(i);

            for (int j = 0; j < party.PartySize; j++)
            {
                // Slots are found by name, so the slots prefab needs children named Slot0 up to
                // Slot(PartySize-1).
                Transform slotTransform = createdSlots.transform.Find("Slot" + j);
                // キャラサムネ
                CharacterThumb thumb = InstantiateThumb(slotTransform, proxies[j], null);
                thumb.OnPressDelegate = OnPartyCharacterPressed;

                // キャラプロフィールスプライトをタップ
                SimpleButton profileSprite = thumb.transform.Find("Character").GetComponent<SimpleButton>();
                profileSprite.playOnUp = "1";
                // Only the z of the collider centre changes; x and y are kept as the prefab set
                // them.
                BoxCollider profileCollider = thumb.transform.Find("Character").GetComponent<BoxCollider>();
                Vector3 profileScale = profileCollider.center;
                profileScale.z = TapPriorityThumbnail;
                profileCollider.center = profileScale;
                

                // リーダーかどうかの判定
                bool isLeader = (j == 0);
                // Slot 0 is the leader: its info row gets the leader background, while the other
                // rows get the sub-character layout.
                SetupCharaInfo(thumb, isLeader);

                // パーティスライダーで動かせるようにする
                slider.AddPartySliderDragger(thumb);
                party.PartyThumb[j] = thumb;
                // Favourite toggles on any party thumbnail go to OnDidChangeIsFavorite, which
                // updates every copy of that character across all parties.
                party.PartyThumb[j].OnDidChangeIsFavorite = new CharacterThumb.OnDidChangeIsFavoriteHandler(OnDidChangeIsFavorite);
                party.PartyOverlay[j] = InstantiateThumbOverlay(thumb.transform);
                // BoxPartyProxy mirrors what each slot holds; Undo and SwitchPartyOverlay edit it
                // alongside the thumbnails.
                party.BoxPartyProxy[j] = proxies[j];

                if (IsFavoriteCharacterThumb(party.PartyThumb[j]))
                {
                    party.PartyOverlay[j].ShowFavoriteIcon();
                }
            }

            // Run once every slot of this party has been filled.
            party.InitializeParameters();
            _allParty.parties[i] = party;
        }

        slider.Reposition();

        uint currentPartyIndex = 0;

        // An in-range request from InitializePartyIndex wins; otherwise the user's stored current
        // party is shown. Example: with MaxParties 5, a request of 2 opens the third page, while
        // UInt32.MaxValue opens CurrentPartyIndex.
        if (0 <= _initialPartyIndex && _initialPartyIndex < _userParty.MaxParties)
        {
            currentPartyIndex = _initialPartyIndex;
        }
        else
        {
            currentPartyIndex = _userParty.CurrentPartyIndex;
        }

        _allParty.CurrentIndex = currentPartyIndex;
        _curParty = _allParty.parties[currentPartyIndex];

       
        // 初期位置
        slider.InitialIndex((int)currentPartyIndex);

        // パーティラベル
        if (partyLabel.I18nParameters == null)
        {
            partyLabel.I18nParameters = new string[1];
        }
        // The label shows a 1-based number, so index 0 reads as 1.
        partyLabel.I18nParameters[0] = (currentPartyIndex + 1).ToString();
        partyLabel.UpdateTranslation();

        // 初期位置に戻すのに利用する
        _initialPartyIds = GetPartyCharacterIds();
        // Close compares against this stored index rather than currentPartyIndex, so leaving on a
        // page other than the user's stored current party counts as a change.
        _initialPartyIndex = _userParty.CurrentPartyIndex;
    }

    public override void PopContext()
    {
        // 子からPopContextしてきた時はスクリプトを有効にする
        enabled = true;

        // The flags and selections are static and set by the pushed list screen; when both are
        // set, Undo takes precedence over a swap.
        if (UndoRequestFlag)
        {
            Undo();
        }
        else if (SelectFromBoxFlag && SelectedDeckCharacterThumb != null)
        {
            SwitchCharacters();
        }

        // Runs after either branch so the info rows match the proxies the slots now hold.
        RefreshCurrentPage();

        // Clears the box-side request but leaves SelectedDeckCharacterThumb, which Undo and
        // SwitchCharacters clear themselves; if neither ran, the deck selection survives into the
        // next press.
        ResetRequest();

        base.PopContext();
    }

    /// <summary>
    /// ボックスにキャラクターを追加した時を呼び出す
    /// </summary>
    /// <param name="thumb"></param>
    protected override void OnDidAddBoxCharacter(CharacterThumb thumb)
    {
    }

    /// <summary>
    /// ボックスからキャラクターを削除した時を呼び出す
    /// </summary>
    /// <param name="thumb"></param>
    protected override void OnDidRemoveBoxCharacter(CharacterThumb thumb)
    {
    }

    /// <summary>
    /// 編成キャラ押下
    /// </summary>
    /// <param name="thumb"></param>
    /// <param name="isDown"></param>
    protected void OnPartyCharacterPressed(CharacterThumb thumb, bool isDown)
    {
        // 下から離した時
        if (!isDown)
        {
            base.SetNeedsReloadCheckDeckProxy();

            // The list screen reads the shown party through this static and reports its choice
            // back through this class's statics, which PopContext handles.
            PartyFormationListScreen.CurrentParty = _curParty;
            SelectedDeckCharacterThumb = thumb;

            ScreenController.Instance.PushScreen(partyFormationListContentsPrefab);
        }
    }

    /// <summary>
    /// キャライベントボタン押下
    /// </summary>
    /// <param name="isDown"></param>
    /// <param name="button"></param>
    protected void OnCharacterRowPressed(bool isDown, SimpleButton button)
    {
        // Button.Data holds the thumbnail stored in SetupCharaInfo, so a row tap behaves exactly
        // like a tap on its thumbnail.
        OnPartyCharacterPressed((CharacterThumb)button.Data, isDown);
    }

    /// <summary>
    /// 選択中の編成キャラを外す
    /// </summary>
    protected override void Undo()
    {
        Dbg.Log_lime("PartyFormationScreen:Undo > {");

        // True when neither the tapped slot nor the chosen box character gives a character in this
        // party to remove.
        if (IsEmptyUndoTarget())
        {
            Dbg.Log_lime("PartyFormationScreen:Undo > show none remove chara popup");
            ShowNoneRemoveCharacterPopup();
        }
        else
        {
            // Slot position of the tapped character: 0 is the leader, 1 to PartySize-1 can be
            // removed, and a negative result does nothing. Example: a tapped character in slot 2
            // clears BoxPartyProxy[2] and reloads that thumbnail empty.
            int removeCharacterIndex = _curParty.GetBoxCharacterIndexById(SelectedDeckCharacterThumb.Proxy.userCharacterId);
            Dbg.Log_lime("PartyFormationScreen:Undo > removeCharacterIndex = " + removeCharacterIndex);

            // リーダーは外せない
            if (removeCharacterIndex == 0)
            {
                ShowDontRemoveLeaderPopup();
            }
            else if (removeCharacterIndex > 0)
            {
                SoundManager.Instance.PlaySE("2");
                _curParty.BoxPartyProxy[removeCharacterIndex] = null;
                LoadCharacterWithIsFavoriteIcon(_curParty.PartyThumb[removeCharacterIndex], null);
            }
        }

        // The frame is hidden only when a thumbnail is selected, because DeSelectCharacter reads
        // its transform.
        if (SelectedDeckCharacterThumb != null)
        {
            DeSelectCharacter();
        }

        SelectedDeckCharacterThumb = null;
        // Stats are redrawn even when nothing was removed.
        UpdateParameters();
    }

    /// <summary>
    /// お気に入り状態が変わった時、全パーティの同じキャラのアイコンを更新する
    /// </summary>
    /// <param name="thumb"></param>
    /// <param name="state"></param>
    protected override void OnDidChangeIsFavorite(CharacterThumb thumb, bool state)
    {
        foreach (Party party in _allParty.parties)
        {
            for (int i = 0; i < party.PartySize; i++)
            {
                // Matched by id rather than by reference, so a character placed in several parties
                // has each of its icons updated.
                if (party.PartyThumb[i].Id == thumb.Id)
                {
                    if (state)
                    {
                        CharacterThumbOverlay overlay = party.PartyOverlay[i];
                        overlay.ShowFavoriteIcon();
                    }
                    else
                    {
                        CharacterThumbOverlay overlay = party.PartyOverlay[i];
                        overlay.HideFavoriteIcon();
                    }
                }
            }
        }
    }

    /// <summary>
    /// アクション更新(編成画面では何もしない)
    /// </summary>
    protected override void UpdateActions()
    {
    }

    /// <summary>
    /// リーダーキャラクタを外さない用のポップアップ表示
    /// </summary>
    protected void ShowNoneRemoveCharacterPopup()
    {
        // 選択SE
        SoundManager.Instance.PlaySE("1");

        // タップ不可をセット
        this.enabled = false;

        // The screen stays disabled until the popup's button is released, so other taps are
        // ignored meanwhile.
        SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("party_formation_none_removecharacter","party_formation_none_removecharacter");
        popup.SetupMiddleButton("yes_", (bool isDown, SimpleButton button) =>
        {
            // Acts on release only, and only while the popup is still enabled.
            if (!isDown && popup.enabled)
            {
                popup.Close();

                // タップ可能をセット
                this.enabled = true;
            }
        });
        popup.Show();
    }

    /// <summary>
    /// パーティ枠の移動ポップアップ表示
    /// </summary>
    protected void ShowDontRemoveLeaderPopup()
    {
        // 選択SE
        SoundManager.Instance.PlaySE("1");

        // タップ不可をセット
        this.enabled = false;

        // Same disable, close and re-enable pattern as ShowNoneRemoveCharacterPopup, with the
        // leader-specific texts.
        SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("party_formation_not_change", "party_formation_not_remove_leader");
        popup.SetupMiddleButton("yes_", (bool isDown, SimpleButton button) =>
        {
            if (!isDown && popup.enabled)
            {
                popup.Close();

                // タップ可能をセット
                this.enabled = true;
            }
        });
        popup.Show();
    }

    protected void PartySetAnalytics(UserCharactersPartySetRequest request)
    {
        // 実際の編成を送っていない、もしくはこちらの採番を送っていない時は何もしない
        UserDeckData deck = SG2Instance.User.Data.deck;
        // Nothing is recorded without a party list, or without a loaded deck to resolve its
        // user-character ids.
        if (request.party == null || deck == null)
        {
            return;
        }

        // 編成アクションを記録
        // 実際に使用したキャラクターIDを特定する。
        uint index = request.partyIndex;
        List<uint> charIds = new List<uint>(4);
        // request.party is the flattened list from GetPartyCharacterIds, read as four entries per
        // party. Example: partyIndex 2 reads entries 8 to 11 and stops early if the list is
        // shorter.
        int start = 4 * (int)index;
        int end = start + 4;
        for (int i = start; i < end; i++)
        {
            if (i >= request.party.Count)
            {
                break;
            }
            if (String.IsNullOrEmpty(request.party[i]))
            {
                continue;
            }
            // Entries are user-character ids; the deck lookup turns each into its characterId, and
            // ids not found in the deck are skipped.
            UserCharacterData data = deck[request.party[i]];
            if (data == null)
            {
                continue;
            }
            charIds.Add(data.characterId);
        }

        // 編成しないとリーダーのIDを使用できないので、何もしない
        if (charIds.Count <= 0)
        {
            return;
        }

        // 編成をしたので編成イベントを送る
        Dictionary<string, string> segmentation = new Dictionary<string, string>(5);
        SG2Instance.AddUserSegmentation(segmentation);
        // The first resolved character is reported as leader; if slot 0 is empty or unresolved,
        // the next filled slot's character is used instead.
        segmentation["leader_id"] = charIds[0].ToString();
        // The party number is reported 1-based.
        segmentation["party"] = (index + 1).ToString();
        CountlyManager.Emit("party.set", 1, segmentation);

        // 編成に使用したキャラクターを送る
        foreach (uint charId in charIds)
        {
            // A fresh dictionary per event, so each party.set_character event carries only its own
            // char_id.
            segmentation = new Dictionary<string, string>(4);
            SG2Instance.AddUserSegmentation(segmentation);
            segmentation["char_id"] = charId.ToString();
            CountlyManager.Emit("party.set_character", 1, segmentation);
        }
    }

    /// <summary>
    /// パラメータ文字列を取得
    /// </summary>
    /// <param name="total"></param>
    /// <param name="diff"></param>
    /// <returns></returns>
    private string GetParameterString(ulong total, int diff)
    {
        // Builds colour-tagged text from the sign of diff. Example: total 1200 with diff -300
        // gives "[ff9999]d1200", and diff 0 gives " 1200".
        string s = " ";

        if (diff < 0)
        {
            s = "[ff9999]d";    // 減ったRGB
        }
        else if (diff > 0)
        {
            s = "[66ccff]u";    // 増えたRGB
        }
        s += total.ToString();

        return s;
    }

    /// <summary>
    /// サムネのオーバーレイを取得
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    private CharacterThumbOverlay GetOverlay(Transform t)
    {
        // Uses the base overload with the child named Overlay.
        return GetOverlay(t, "Overlay");
    }

    /// <summary>
    /// キャラを読み込み、お気に入りアイコンを更新する
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    protected void LoadCharacterWithIsFavoriteIcon(CharacterThumb from, UserCharacterProxy to)
    {
        CharacterThumbOverlay overlay = GetOverlay(from.transform);

        // With a proxy, the favourite icon follows the newly loaded character; with null, the slot
        // is emptied and every overlay marker is switched off.
        if (to != null)
        {
            from.LoadCharacter(to, null, true, CharacterThumb.ParameterType.Level);

            if (IsFavoriteCharacterThumb(from))
            {
                overlay.ShowFavoriteIcon();
            }
            else
            {
                overlay.HideFavoriteIcon();
            }
        }
        else
        {
            from.LoadCharacter((UserCharacterProxy)null, null, true, CharacterThumb.ParameterType.Level);
            overlay.DisableAll();
            overlay.HideFavoriteIcon();
        }
    }

    /// <summary>
    /// 編成中のパーティからのものをタップしたときと、ボックスからタップしたもののオーバーレイを入れ替える
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    protected void SwitchPartyOverlay(CharacterThumb from, UserCharacterProxy to)
    {
        // fromIndex is the tapped slot; toIndex is the slot already holding the chosen character,
        // or -1. Example: in party A,B,C,D, tapping slot 1 and choosing D gives A,D,C,B, while
        // choosing E, absent from the party, gives A,E,C,D.
        int fromIndex = _curParty.GetBoxCharacterIndexByPartyThumb(from);
        int toIndex = _curParty.GetPartyCharacterIndexById(to.userCharacterId);
        // Read before either write, since slot fromIndex is overwritten below.
        UserCharacterProxy fromBoxCharacter = _curParty.BoxPartyProxy[fromIndex];

        // もしボックスインデックスに居ない場合は編成の数が増えている。
        if (toIndex != -1)
        {
            _curParty.BoxPartyProxy[toIndex] = fromBoxCharacter;
        }

        _curParty.BoxPartyProxy[fromIndex] = to;
    }

    /// <summary>
    /// 現在表示しているパーティのキャラクターのユーザーIDを取得する。
    /// </summary>
    /// <returns></returns>
    protected UserPartyData GetPartyCharacterIds()
    {
        // Covers every party, not only the shown one, in page order and then slot order; empty or
        // missing thumbnails add String.Empty, so each party keeps exactly PartyThumb.Length
        // positions.
        UserPartyData list = new UserPartyData();

        foreach (var party in _allParty.parties)
        {
            foreach (CharacterThumb thumb in party.PartyThumb)
            {
                if (thumb == null || String.IsNullOrEmpty(thumb.Id))
                {
                    list.Add(String.Empty);
                    continue;
                }

                list.Add(thumb.Id);
            }
        }

        return list;
    }

    /// <summary>
    /// 画面下部のパーティパラメーターを更新
    /// </summary>
    protected void UpdateParameters()
    {
        // Party size is taken from the attack array here, so attackParametersLabel needs at least
        // that many entries.
        int partySize = _curParty.PrePartyAttackPoints.Length;

        uint partyTotalHp = 0;
        uint partyTotalRecovery = 0;
        uint[] partyAttackPoints = new uint[partySize];
        uint partyCost = 0;
        uint partyTotalLuck = 0;

        int diffHp = 0;
        int diffRecovery = 0;
        int[] diffAtk = new int[partySize];
        int diffCost = 0;
        int diffTotalLuck = 0;

        // Refreshes the party's totals before they are read below; the diffs compare them with the
        // party's Pre values.
        _curParty.UpdateParameters();

        for (int i = 0; i < partySize; i++)
        {
            partyAttackPoints[i] = 0;
            diffAtk[i] = 0;
        }

        partyTotalHp += _curParty.PartyHitPoints;
        partyTotalRecovery = _curParty.PartyRecoveryPoints;
        partyAttackPoints = _curParty.PartyAttackPoint;
        partyCost = _curParty.PartyCost;
        partyTotalLuck = _curParty.MaxLuck;

        // The uint subtraction wraps, and the cast back to int (unchecked by default) restores the
        // sign. Example: HP 1200 against a previous 1500 gives -300.
        diffHp = (int)(partyTotalHp - _curParty.PrePartyHitPoints);
        diffRecovery = (int)(partyTotalRecovery - _curParty.PrePartyRecoveryPoints);
        for (int i = 0; i < partySize; i++)
        {
            diffAtk[i] = (int)(partyAttackPoints[i] - _curParty.PrePartyAttackPoints[i]);
        }
        diffCost = (int)(partyCost - _curParty.PrePartyCost);
        diffTotalLuck = (int)(_curParty.MaxLuck - _curParty.PreMaxLuck);

        // パラメータラベル
        string parameterString = GetParameterString(partyTotalHp, diffHp);
        hpParameterLabel.SetTranslated(parameterString);

        parameterString = GetParameterString(partyTotalRecovery, diffRecovery);
        recoveryParameterLabel.SetTranslated(parameterString);

        for (int i = 0; i < partySize; i++)
        {
            parameterString = GetParameterString(partyAttackPoints[i], diffAtk[i]);

            if (attackParametersLabel[i] != null)
            {
                attackParametersLabel[i].SetTranslated(parameterString);
            }
        }

        parameterString = GetParameterString(partyTotalLuck, diffTotalLuck);
        totalCostLabel.SetTranslated(parameterString);
    }

    /// <summary>
    /// パーティを変更した時
    /// </summary>
    /// <param name="index"></param>
    protected void SetPartyCharacters(uint index)
    {
        // A frame on a thumbnail from the page being left is hidden, and the selection is dropped
        // so a later PopContext cannot swap into the old page.
        if (SelectedDeckCharacterThumb != null)
        {
            Transform t = SelectedDeckCharacterThumb.transform;
            CharacterThumbOverlay overlay = GetOverlay(t);

            if (overlay != null)
            {
                overlay.HideFrame();
            }

            SelectedDeckCharacterThumb = null;
        }

        SelectedDeckCharacterThumb = null;

        _allParty.CurrentIndex = index;

        Party prevParty = _curParty;
        Party newParty = _allParty.CurrentParty;

        // Only the shown party's thumbnails keep live colliders, and the page being left also
        // loses its overlay backgrounds.
        for (int i = 0; i < prevParty.PartySize; i++)
        {
            prevParty.PartyThumb[i].ButtonCollider.enabled = false;
            prevParty.PartyOverlay[i].HideBackground();
        }
        for (int i = 0; i < newParty.PartySize; i++)
        {
            newParty.PartyThumb[i].ButtonCollider.enabled = true;
        }

        _curParty = newParty;

        // ラベル更新
        if (partyLabel.I18nParameters == null)
        {
            partyLabel.I18nParameters = new string[1];
        }
        partyLabel.I18nParameters[0] = (_allParty.CurrentIndex + 1).ToString();
        partyLabel.UpdateTranslation();

        // Moves the box priority to the newly shown page before its stats are redrawn.
        UpdateSortCharacters();
        UpdateParameters();
    }

    /// <summary>
    /// 画面ソート(編成リストではソートしない)    
    /// </summary>
    protected override void UpdateSortCharacters()
    {
       // _allParty is null until InitializePartyCharacters runs, so earlier calls leave
       // _priorityPartyIndex as InitializeBox set it.
       if (_allParty == null)
        {
            return;
        }

       _priorityPartyIndex = (int)_allParty.CurrentIndex;
    }

    /// <summary>
    /// 編成をサーバへ送信し、完了後に画面を閉じる
    /// </summary>
    protected void SyncFormation(UserPartyData party, uint partyIndex)
    {
        UserCharactersPartySetRequest request = new UserCharactersPartySetRequest();

        request.party = party;
        request.partyIndex = partyIndex;
        UserCharactersPartySetAPI api = new UserCharactersPartySetAPI(request);

        // The first callback runs on success, recording analytics and then closing; the second
        // picks the error dialog type.
        ScreenController.Instance.ExecuteClientAPI(
            api,
            "characters_party_set",
            error =>
            {
                // [フラグデータ記録] APIの実行結果:パーティ編成
                PartySetAnalytics(request);

                TerminateClose();
                return true;
            },

            delegate(APIError error, string context)
            {
                // Codes not listed keep CANCEL_RETRY; state and input errors get an OK-only
                // dialog, and transport errors get a RETRY one.
                ScreenController.APIErrorDialogType type =
                    ScreenController.APIErrorDialogType.CANCEL_RETRY;

                // このエラーからの復帰は望めないので再度のリトライは促さないものにする。
                switch (error.Code)
                {
                    case "unspecified":
                        type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                        break;
                    case "status_invalid":
                    case "party_cost_limit":
                    case "not_found":
                    case "syntax_invalid ":
                        type = ScreenController.APIErrorDialogType.OK;
                        break;
                    case "internet_unreachable":
                    case "connection":
                    case "response_read":
                    case "response_parse":
                        type = ScreenController.APIErrorDialogType.RETRY;
                        break;
                }

                return type;
            }, true, false);
    }

    /// <summary>
    /// ボックスからキャラを選んで編成中のキャラを外した時
    /// </summary>
    protected void SwitchCharacters()
    {
        // Both sides of the swap must be set; when called from PopContext, enabled has just been
        // set to true.
        if (enabled && SelectedBoxCharacterProxy != null && SelectedDeckCharacterThumb != null)
        {
            // The thumbnail in the shown party that already holds the chosen character, or null
            // when that character is not in this party.
            CharacterThumb boxThumb = _curParty.GetPartyCharacterById(SelectedBoxCharacterProxy.userCharacterId);

            // リーダーと交換する場合は表示するのみで実際の交換は行わない
            if (SelectedDeckCharacterThumb.Proxy == null
                && boxThumb == _curParty.GetLeaderCharacter())
            {
                // An empty tapped slot with the leader as the choice would move the leader out and
                // leave slot 0 empty, so only the popup is shown.
                ShowDontRemoveLeaderPopup();
            }
            else
            {
                // Proxies are swapped in BoxPartyProxy first; the thumbnails follow below.
                SwitchPartyOverlay(SelectedDeckCharacterThumb, SelectedBoxCharacterProxy);
                SoundManager.Instance.PlaySE("1");

                if (boxThumb != null)
                {
                    // Runs before the tapped thumbnail is reloaded, because
                    // SelectedDeckCharacterThumb.Proxy must still hold its old character for the
                    // two slots to trade.
                    LoadCharacterWithIsFavoriteIcon(boxThumb, SelectedDeckCharacterThumb.Proxy);
                }

                LoadCharacterWithIsFavoriteIcon(SelectedDeckCharacterThumb, SelectedBoxCharacterProxy);
            }

            // Clears the selection in both branches, and stats are redrawn even when the leader
            // popup blocked the swap.
            DeSelectCharacter();
            UpdateParameters();
        }
    }

    /// <summary>
    /// キャラの選択解除
    /// </summary>
    protected void DeSelectCharacter()
    {
        // Requires a selected thumbnail; callers check for null first.
        CharacterThumbOverlay overlay = GetOverlay(SelectedDeckCharacterThumb.transform);
        overlay.HideFrame();

        SelectedDeckCharacterThumb = null;
    }

    /// <summary>
    /// 取り消しキャラクター指定時のチェックを行う
    /// それぞれのキャラプロキシがnullであればtrueを返却する。
    /// </summary>
    private bool IsEmptyUndoTarget()
    {
        // Example: an empty tapped slot with a box character not in this party gives true, while a
        // tapped slot holding a character gives false.
        bool flag = (SelectedDeckCharacterThumb == null || SelectedDeckCharacterThumb.Proxy == null)
            && (SelectedBoxCharacterProxy == null 
            || _curParty.GetBoxCharacterIndexById(SelectedBoxCharacterProxy.userCharacterId) < 0);

        return flag;
    }

    /// <summary>
    /// 各種リクエストを初期化する
    /// </summary>
    private void ResetRequest()
    {
        UndoRequestFlag = false;
        SelectFromBoxFlag = false;
        SelectedBoxCharacterThumb = null;
        SelectedBoxCharacterProxy = null;
    }

    /// <summary>
    /// 編成下のキャラ情報面を増やす
    /// </summary>
    /// <param name="parent"></param>
    private PartyCharaRowContents InstantiateCharaRow(Transform parent)
    {
        // Created under the thumbnail, renamed CharaRow so RefreshCurrentPage can find it by path,
        // and moved to local z 1.
        GameObject charaRow = NGUIUtils.InstantiateFarAway(charaRowPrefab, parent, charaRowPrefab.transform);
        charaRow.name = "CharaRow";
        PartyCharaRowContents charaRowContents = charaRow.GetComponent<PartyCharaRowContents>();
        Vector3 pos = charaRowContents.transform.localPosition;
        pos.z = 1f;
        charaRowContents.transform.localPosition = pos;

        return charaRowContents;
    }

    /// <summary>
    /// スライダーの下に付ける編成中のキャラ情報を表示する枠を追加する
    /// </summary>
    /// <param name="thumb"></param>
    /// <param name="isLeader"></param>
    private void SetupCharaInfo(CharacterThumb thumb, bool isLeader)
    {
        PartyCharaRowContents charaRow = InstantiateCharaRow(thumb.transform);
        UserCharacterProxy proxy = thumb.Proxy;

        // キャライベント情報表示
        charaRow.RefreshCharaInfo(proxy, isLeader);
        Transform t = charaRow.transform.Find("Background");

        // タップ領域の追加
        SimpleButton button = t.GetComponent<SimpleButton>();
        // Row taps reach OnCharacterRowPressed, which forwards the thumbnail stored in Data.
        button.OnPressDelegate = OnCharacterRowPressed;

        button.Data = thumb;

        BoxCollider rowCollider = t.GetComponent<BoxCollider>();
        Vector3 rowScale = rowCollider.center;
        rowScale.z = TapPriorityBackground;
        rowCollider.center = rowScale;

        // ドラッグによるスライド判定を実装
        PartySliderDragger rowDragger = t.gameObject.AddComponent<PartySliderDragger>();
        // The added dragger lets drags that start on the row move the page slider.
        rowDragger.slider = slider;

        // リーダー背景色設定
        if (isLeader)
        {
            UISlicedSprite sprite = t.GetComponent<UISlicedSprite>();
            sprite.spriteName = "window_A_red";
            button.Sprite = null;
            button.Sprite = sprite;
        }
        else if (!isLeader)
        {
            // 親キャラの色は変わらないので、子キャラの情報表示枠のサイズを変更。
            charaRow.AdjustLayoutForSubChara();
        }
    }

    /// <summary>
    /// 画面情報を更新する
    /// </summary>
    private void RefreshCurrentPage()
    {
        for (int j = 0; j < _curParty.PartyThumb.Length; j++ )
        {
            // Depends on the slider's hierarchy naming: Grid, then Party plus the current index,
            // then Slot, Character and the CharaRow named in InstantiateCharaRow.
            string path = "Grid/Party" + _allParty.CurrentIndex + "/Slot" + j + "/Character/CharaRow";
            Transform charaRowTransform = slider.transform.Find(path);
            PartyCharaRowContents charaRowContents = charaRowTransform.gameObject.GetComponent<PartyCharaRowContents>();
            CharacterThumb party = _curParty.PartyThumb[j];
            // The row takes the proxy the thumbnail holds now, so swaps and removals made in
            // PopContext show up.
            UserCharacterProxy proxy = party.Proxy;
            bool isLeader = (j == 0);

            charaRowContents.RefreshCharaInfo(proxy, isLeader);
        }
    }
}
