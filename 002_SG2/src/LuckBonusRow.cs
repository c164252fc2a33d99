/*
 * Fills one player row of the luck bonus list: the inherited thumbnail, name and rank parts, a
 * luck value, a player-order sprite and a strip of dog tags, one tag per rarity passed in. When no
 * rarities are given, it stops and hides the row's arrow animation instead.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ラックボーナスで表示するキャラクター表示
/// MatchingPlayrRowと同様のキャラ表示
/// </summary>
public class LuckBonusRow : CharacterThumbRowContents
{
    private const float DOG_TAG_DISTANCE = 25f;
    private const string DOG_TAG_SPRITE_TEMPLATE = "pod{0}";

    [SerializeField]
    protected GameObject _dogtagPrefab;

    [SerializeField]
    protected Transform dogtagRoot;

    [SerializeField]
    protected UISysFontLabel _luckLabel;

    // リアルタイムで変動する数字ラベル用、プレイヤーの順番
    [SerializeField]
    protected UISprite _spriteUserIndex;

    [SerializeField]
    protected GameObject arrowManager;

    /// <summary>
    /// Looks up the base class's thumbnail, nickname and rank transforms by fixed child paths, so
    /// the prefab must keep that hierarchy.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        this._thumbContainer = this._transform.Find("MiddlePanel/Thumbnail");
        this._nickNameTrans = this._transform.Find("MiddlePanel/UserParam/NickName");
        this._rankTrans = this._transform.Find("MiddlePanel/UserParam/Rank");
    }

    public override void SetThumb(uint characterId, uint level, uint skillLevel, UISimpleGrid grid)
    {
        base.SetThumb(characterId, level, skillLevel, grid);
    }

    public override void SetThumb(SG2.UserCharacterProxy proxy, UISimpleGrid grid)
    {
        base.SetThumb(proxy, grid);
    }

    public void UpdateLuck(uint luck)
    {
        this._luckLabel.Text = luck.ToString();
        this._luckLabel.enabled = true;
    }

    public void UpdateUserIndex(string userIndex)
    {
        this._spriteUserIndex.spriteName = MatchingManager.GetPlayerIndexSmallSpriteName(userIndex);
    }

    // ギフトを送ったプレイヤーのダグタグを生成する
    public void SetDogtag(List<uint> characterRarities)
    {
        // characterRarities must not be null. Tags are laid out left to right, 25 units apart, and
        // each sprite name is the rarity put into the template, so rarity 3 gives "pod3".
        float distance = 0f;

        if (characterRarities.Count > 0)
        {
            foreach (var rarity in characterRarities)
            {
                var dogtag = NGUIUtils.Instantiate(this._dogtagPrefab, this.dogtagRoot);
                dogtag.transform.localPosition = new Vector3(distance, 0f, 0f);
                distance += LuckBonusRow.DOG_TAG_DISTANCE;
                
                var sprite = dogtag.GetComponent<UISprite>();
                sprite.spriteName = string.Format(LuckBonusRow.DOG_TAG_SPRITE_TEMPLATE, rarity);
            }
        }
        else // ダグタグの表示がなければ矢印も消す
        {
            // End is set before the object is deactivated, so the manager's Update has nothing to
            // play even if the object is turned back on.
            var script = this.arrowManager.GetComponent<AnimationArrowManager>();
            script.SetState(AnimationArrowManager.StateType.End);
            this.arrowManager.SetActive(false);
        }
    }
}
