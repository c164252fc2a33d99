/*
 * Shows one login-bonus reward, either as an item sprite with a count label or as a character
 * texture, and runs its HOTween animations. Initialize should run first, because it records the
 * resting position that the jump loop bounces around. The two fields publicSeq and publicSeq2 are
 * shared slots. Each animation kills whatever sits in its slot before storing its own sequence, so
 * starting a new animation in a slot cancels the one already there. The reveal chain runs
 * IconInitAnimation's delay, then the scale-up in publicSeq, while a shake plays in publicSeq2 at
 * the same time.
 */
using System;
using System.Linq;
using UnityEngine;

public class LoginBonusIcon : MonoBehaviour {
    //	画像（アイテム）
    public GameObject iconSprite;
    public GameObject unitIconSprite;

    //	値ラベル
    public GameObject valueLabel;
    public UILabel uiLabelValue;

    public GameObject iconParent;

    //アイコンモーション（獲得時）
    public HOTMotionSeq motionGet;

	/// <summary>
	/// Main slot, used by the reveal delay, scale, fall, jump loop and get-item delay. Any of these
	/// replaces the others.
	/// </summary>
	public Holoville.HOTween.Sequence publicSeq;
	/// <summary>
	/// Second slot, used by the shakes and the fall's delayed shake, so a shake can run beside a
	/// main-slot tween.
	/// </summary>
	public Holoville.HOTween.Sequence publicSeq2;

    /// <summary>
    /// Set by IconInitAnimation and read by PlayMotionGetItem to build the sound name. It stays 0
    /// if the reveal was never requested.
    /// </summary>
    private UInt32 _itemIndex = 0;
    /// <summary>
    /// Recorded in Initialize. The jump loop tweens y to 60 above this value and back.
    /// </summary>
    private Vector3 _defaultPos;

    /// <summary>
    /// Set by StopJumpAnimation and never cleared here, so a later StartJumpAnimation plays one
    /// cycle without looping.
    /// </summary>
    private Boolean _isEndJump = false;
    public ParticleSystem particleGlitter;

    /// <summary>
    /// Stops the glitter and kills both stored sequences, so nothing keeps animating this object
    /// after it is destroyed.
    /// </summary>
    protected void OnDestroy() {
        if (particleGlitter != null) {
            particleGlitter.Stop();
        }
		HOTweenUtils.Kill(ref publicSeq);
		HOTweenUtils.Kill(ref publicSeq2);
	}

    public void Initialize(SG2.UserRewardData reward) {
        // Recorded before the null check, so even an empty icon has a base position for the jump
        // loop.
        _defaultPos = transform.localPosition;

        if (reward == null) {
           InitializeNothing();
           return;
        }

        // Every type except CHAR takes the sprite path, including types that GetValue does not
        // list.
        if (reward.type != REWARD_TYPE.CHAR) {
            InitializeIcon(reward);
        }
        else {
            InitializeUnitIcon(reward);
        }
    }

    //	報酬なしのとき
    private void InitializeNothing() {
        // Only the three visuals are hidden. iconParent and the particles are left as they are.
        iconSprite.SetActive( false);
        unitIconSprite.SetActive( false);
        valueLabel.SetActive(false);
    }

	//	アイテム以外のアイコンを初期化
	private void InitializeIcon(SG2.UserRewardData reward) {
        iconSprite.SetActive(true);
        unitIconSprite.SetActive(false);

        //アイコン
        UISprite sprite = iconSprite.GetComponent<UISprite>();
        if (sprite != null) {
            // The sprite name comes from the reward, and MakePixelPerfect resizes the widget to
            // that sprite's native size.
            sprite.spriteName = UserRewardFormatUtils.GetIconSpriteName(reward);
            sprite.MakePixelPerfect();
        }

        //個数
        I18n.LocalizableBase text = valueLabel.GetComponent<I18n.LocalizableBase>();
        if (text != null) {
					// Types outside the four cases in GetValue show 0.
					uint value = GetValue(reward);
					text.I18nKey = "menu.login_bonus.days.value";
					text.I18nParameters = new object[]{value.ToString()};
					text.UpdateTranslation();
        }
    }

    //	上記以外のアイコンを初期化
    private void InitializeUnitIcon(SG2.UserRewardData reward) {
        iconSprite.SetActive(false);
        unitIconSprite.SetActive(true);
        // Character rewards carry no count, so the label stays hidden.
        valueLabel.SetActive( false);

        //アイコン
        CharacterSDTexture texture = unitIconSprite.GetComponent<CharacterSDTexture>();
        if (texture != null) {
            // Loading is asynchronous, and OnDidLoadHandler_SDTexture adjusts the texture once the
            // load finishes.
            texture.Load(reward.characterId, false, false, OnDidLoadHandler_SDTexture);
        }
    }

    /// <summary>
    /// Sets point filtering and repeat wrapping, then mirrors the texture horizontally by moving x
    /// to the old width and negating the width. For example, a uvRect of (0,0,1,1) becomes
    /// (1,0,-1,1).
    /// </summary>
    private void OnDidLoadHandler_SDTexture(ResourceUITexture t, bool success) {
        t.Texture.mainTexture.filterMode = FilterMode.Point;
        t.Texture.mainTexture.wrapMode = TextureWrapMode.Repeat;

        var rect = t.Texture.uvRect;
        rect.x = rect.width;
        rect.width = -rect.width;
        t.Texture.uvRect = rect;
    }

    //	報酬獲得数を取得（アイテム報酬以外）
    private UInt32 GetValue(SG2.UserRewardData reward) {
		// Each reward type reads its own counter as written (ITEM reads stones). Any other type
		// gives 0.
		switch (reward.type) {
		case REWARD_TYPE.ITEM:
			return reward.stones;
		case REWARD_TYPE.COIN:
			return reward.coins;
		case REWARD_TYPE.ITEM_FRIEND_POINT:
			return reward.friendPoints;
		case REWARD_TYPE.ITEM_TICKET:
			return reward.tickets;
		default:
			return 0;
		}
	}

    //	（受け取ったことのない）アイコン表示時のアニメーション
    public void IconInitAnimation(UInt32 itemIndex, UInt32 curDays, Action callBack)
    {
        _itemIndex = itemIndex;

        // Indexes below curDays are skipped entirely, with no delay, no reveal and no callback, so
        // a caller that waits on callBack must not count them. This check also keeps the
        // subtraction below from wrapping around.
        if (_itemIndex < curDays ) return;

        // When the wait ends, the label and iconParent are shown and the scale-up starts. The wait
        // is 0.7 s plus 0.05 s for each index past curDays; for example, index 5 with curDays 3
        // waits 0.8 s.
        var seq = new Holoville.HOTween.Sequence( new Holoville.HOTween.SequenceParms()
        .OnComplete( () => {
            valueLabel.SetActive(true);
            iconParent.SetActive(true);
            IconScaleAnimation(callBack);
        }));

        //0.05秒ずつずらす
        seq.AppendInterval(0.7f + (float)(_itemIndex - curDays) / 20f);

		HOTweenUtils.Kill(ref publicSeq);
		publicSeq = seq;
		publicSeq.Play();
    }

    //	表示時のスケールアニメ
    protected void IconScaleAnimation(Action callBack)
    {
        // Shrinks to 1% of the current scale, then tweens to Vector3.one over 0.2 s with
        // overshoot. The end scale is one whatever the starting scale was.
        iconParent.transform.localScale = iconParent.transform.localScale * 0.01f;

        var seq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms()
        .OnComplete(() => {
            if (callBack != null) {
                callBack();
            }
        }));

        var tparam = new Holoville.HOTween.TweenParms();
        tparam.NewProp("localScale", Vector3.one);
        tparam.Ease(Holoville.HOTween.EaseType.EaseOutBack);
        seq.Append(Holoville.HOTween.HOTween.To(iconParent.transform, 0.2f, tparam));

		HOTweenUtils.Kill(ref publicSeq);
		publicSeq = seq;
		publicSeq.Play();

        // The shake goes into publicSeq2, so it plays alongside the scale tween: a 20° tilt that
        // settles to 0 over 1.2 s.
        IconShakeAnimation(20, 1.2f);
    }

    //	表示時の落下アニメ
    protected void IconFallAnimation(Action callBack) {
        //ポジション
        var localPos = iconParent.transform.localPosition;
        // Raises the icon 60 units, then bounces it back to its original position over 0.3 s.
        iconParent.transform.localPosition = new Vector3(localPos.x, localPos.y + 60f, localPos.z);

        var seq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms()
        .OnComplete(() => {
            if (callBack != null) {
                callBack();
            }
        }));

        var tparam = new Holoville.HOTween.TweenParms();
        tparam.NewProp("localPosition", localPos);
        tparam.Ease(Holoville.HOTween.EaseType.EaseOutBounce);
        seq.Append(Holoville.HOTween.HOTween.To(iconParent.transform, 0.3f, tparam));


		HOTweenUtils.Kill(ref publicSeq);
		publicSeq = seq;
		publicSeq.Play();

        //シェイク
        var seq2 = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms()
        .OnComplete(() => {
            IconShakeAnimation(8, 0.7f);
        }));

        // After 0.2 s, while the fall is still bouncing, this sequence starts an 8° shake that
        // replaces it in publicSeq2.
        seq2.AppendInterval(0.2f);

		HOTweenUtils.Kill(ref publicSeq2);
		publicSeq2 = seq2;
		publicSeq2.Play();
    }

    //	表示時の揺れアニメ
    protected void IconShakeAnimation(float angZ, float time)
    {
        // X and Y rotation are zeroed at once. Only Z starts at angZ and returns elastically to 0
        // over time seconds.
        iconParent.transform.localEulerAngles = new Vector3(0, 0, angZ);

        var seq = new Holoville.HOTween.Sequence();

        var tparam = new Holoville.HOTween.TweenParms();
        tparam.NewProp("localEulerAngles", new Holoville.HOTween.Plugins.PlugVector3Z(0f));
        tparam.Ease(Holoville.HOTween.EaseType.EaseOutElastic);
        seq.Append(Holoville.HOTween.HOTween.To(iconParent.transform, time, tparam));

		HOTweenUtils.Kill(ref publicSeq2);
		publicSeq2 = seq;
		publicSeq2.Play();
    }

    public void StartJumpAnimation() {
        SoundManager.Instance.PlaySE("1b", 1f, 1f, 0);

        // Completion calls this method again, so the jump loops with a sound on every cycle until
        // _isEndJump is set. A stop takes effect at the end of the current cycle.
        var seq = new Holoville.HOTween.Sequence( new Holoville.HOTween.SequenceParms()
        .OnComplete(() => {
            if (_isEndJump == false) {
                StartJumpAnimation();
            }
        }));

        var tparam = new Holoville.HOTween.TweenParms();
        tparam.Ease(Holoville.HOTween.EaseType.EaseOutSine);
        // Each cycle rises 60 above the recorded y in 0.1 s, falls back with a bounce in 0.5 s,
        // then pauses 0.2 s, for 0.8 s in total.
        tparam.NewProp("localPosition", new Holoville.HOTween.Plugins.PlugVector3Y(_defaultPos.y + 60));
        seq.Append(Holoville.HOTween.HOTween.To(transform, 0.1f, tparam));

        tparam.Ease(Holoville.HOTween.EaseType.EaseOutBounce);
        tparam.NewProp("localPosition", new Holoville.HOTween.Plugins.PlugVector3Y(_defaultPos.y));
        seq.Append(Holoville.HOTween.HOTween.To(transform, 0.5f, tparam));

        seq.AppendInterval(0.2f);

		HOTweenUtils.Kill(ref publicSeq);
		publicSeq = seq;
		publicSeq.Play();
    }

    public void StopJumpAnimation() {
        _isEndJump = true;
    }

    public void PlayMotionGetItem(float delay) {
        motionGet.Play(delay);

        // The particle delay matches the motion delay, so both begin together.
        particleGlitter.startDelay = delay;
        particleGlitter.Play();

        // The sound name adds 3 to the stored index; for example, index 2 gives "557_5".
        String seName = "557_" + (this._itemIndex + 3).ToString();

        // When the delay ends, the count label is hidden and the sound plays.
        var seq = new Holoville.HOTween.Sequence( new Holoville.HOTween.SequenceParms()
        .OnComplete(() => {
			valueLabel.SetActive(false);
			SoundManager.Instance.PlaySE(seName, 1f, 1f, 0);
        }));

        seq.AppendInterval(delay);

		HOTweenUtils.Kill(ref publicSeq);
		publicSeq = seq;
		publicSeq.Play();
    }

    public void EndGetItemAnimation() {
        // Hides both images and the label and stops the glitter. iconParent's scale and position
        // are left unchanged.
        iconSprite.SetActive(false);
        unitIconSprite.SetActive(false);

        valueLabel.SetActive( false);

        particleGlitter.Stop();
    }
}
