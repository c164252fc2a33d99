/*
 * Abstract base for one unit on the field, built from the child transforms Base, Body, Shadow and,
 * if present, SkillEffect. Load constructs the unit, then lets the subclass initialize state and
 * create its shadow sprite. Positioning is done by the shadow: the root is placed so its shadow
 * lands on a given point, either at once or through a tween. Every LateUpdate derives z from the
 * root's and shadow's heights, so units lower on screen get a smaller z.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Plugins;
using TweenDelegate = Holoville.HOTween.Core.TweenDelegate;

public abstract class TeamUnitController : MonoConstructable, ITeamUnitController
{
	protected Vector2 _idlePos = Vector2.zero;
	public Vector2 IdlePos { get { return _idlePos; } set { _idlePos = value; } }

    public Vector2 BodyPos
    {
        get
        {
            // Sum of the three local offsets, which equals the body's position only while Base and
            // Body are unscaled and unrotated.
            return _transform.localPosition + _base.localPosition + _body.localPosition;
        }
    }

    /// <summary>
    /// Moves from the sprite's pivot to its centre by half its local scale. For example, a Bottom
    /// pivot with scale 80x120 raises the point by 60 and leaves x unchanged; a Center pivot
    /// changes nothing.
    /// </summary>
    public Vector2 BodyAimPos
    {
        get
        {
            Vector2 pos = this.BodyPos;
            // Without a body sprite, the raw body position is returned.
            if(_bodySprite == null) return pos;

            Vector3 scale = _bodySprite.cachedTransform.localScale;
            switch(_bodySprite.pivot)
            {
            case UIWidget.Pivot.TopLeft:
            case UIWidget.Pivot.Top:
            case UIWidget.Pivot.TopRight:
                pos.y -= scale.y / 2;
                break;
                
            case UIWidget.Pivot.BottomLeft:
            case UIWidget.Pivot.Bottom:
            case UIWidget.Pivot.BottomRight:
                pos.y += scale.y / 2;
                break;
            }
            switch(_bodySprite.pivot)
            {
            case UIWidget.Pivot.TopLeft:
            case UIWidget.Pivot.Left:
            case UIWidget.Pivot.BottomLeft:
                pos.x += scale.x / 2;
                break;
                
            case UIWidget.Pivot.TopRight:
            case UIWidget.Pivot.Right:
            case UIWidget.Pivot.BottomRight:
                pos.x -= scale.x / 2;
                break;
            }

            return pos;
        }
    }

	public Transform TransformBase { get { return _base; } }
	public Transform TransformBody { get { return _body; } }
	public Transform TransformShadow { get { return _shadow; } }
	public Transform TransformSkillEffect { get { return _skillEffect; } }
	protected Transform _base;
	protected Transform _body;
	protected Transform _shadow;
	protected Transform _skillEffect;
	
	public abstract uint MaxHitPoints { get; }
	public abstract uint AttackPoints { get; }
	public UISprite BodySprite { get { return _bodySprite; } }
	public abstract bool IsAlive { get; }
	
	protected UISprite _bodySprite;
	
	protected Sequence _moveToSeq = null;
	
	protected BuffController _buff;
	public    BuffController Buff
	{
		get { return _buff; }
	}
	
	public abstract void InitializeState(BattleController battle);

	protected override bool OnConstruct()
	{
		_base = _transform.Find("Base");
		_body = _base.Find("Body");
		_shadow = _base.Find("Shadow");
		_skillEffect = _base.Find("SkillEffect");
		
		_bodySprite = _body.GetComponent<UISprite>();
		
		_buff = new BuffController();
		
		return true;
	}
	
	protected void Load(BattleController battle)
	{
		Construct();
		
		// 状態を初期化しておく
		InitializeState(battle);
		
		// モーション再生用の疑似オブジェクトを作る
		CreateShadowSprite(battle);
	}
	
	protected abstract void CreateShadowSprite(BattleController battle);
	
	protected void CreateSkillEffectTransform(Vector3 offset)
	{
		// Does nothing if a SkillEffect child exists, whether found in OnConstruct or made by an
		// earlier call.
		if(_skillEffect != null)
			return;
		
		GameObject childObject = new GameObject("SkillEffect");
		Transform childTransform = childObject.transform;
		
		/* 親の設定 */
		childTransform.parent = _base.transform;
		// The new child sits at offset under Base with identity rotation and unit scale, so it
		// follows Base's movement.
		childTransform.localPosition = offset;
		childTransform.localRotation = Quaternion.identity;
		childTransform.localScale = Vector3.one;
		
		_skillEffect = childTransform;
	}
	
	public virtual void UnloadAll(bool destroy)
	{
		// Tweens are killed even when not destroying, so nothing keeps moving an unloaded unit.
		KillTweens();
		
		if(destroy)
			UnityEngine.Object.Destroy(gameObject);
	}
	protected virtual void KillTweens()
	{
		HOTweenUtils.Kill(ref _moveToSeq);
	}
	protected void OnDestroy()
	{
		UnloadAll(false);
	}
	
	protected Vector3 GetShadowPosCenteredAt(Vector2 pos)
	{
		var p = new Vector3();
		var shadowPos = _shadow.localPosition;
		// The root becomes the target minus the shadow's local offset, rounded to whole pixels.
		// For example, target (100,50) with the shadow at (0,-40) gives (100,90); z is kept.
		p.x = Mathf.RoundToInt(pos.x - shadowPos.x);
		p.y = Mathf.RoundToInt(pos.y - shadowPos.y);
		p.z = _transform.localPosition.z;
		return p;
	}
	
	public void StayFixedAt(Vector2 pos)
	{
		// Killing tweens first stops a running move from overwriting the fixed position.
		KillTweens();
		
		_transform.localPosition = GetShadowPosCenteredAt(pos);
	}
	
	public virtual void StayIdle()
	{
		StayFixedAt(_idlePos);
	}
	
	/// <summary>
	/// Uses EaseInSine when no parms are given, and changes given parms in place. The tweener is
	/// returned, not stored in _moveToSeq, so KillTweens reaches it only if a caller keeps it
	/// there.
	/// </summary>
	protected Tweener CreateMoveTo(Vector2 pos, float duration, TweenDelegate.TweenCallback complete = null, TweenParms parms = null)
	{
		if(parms == null)
		{
			parms = new TweenParms().Ease(EaseType.EaseInSine);
		}
		
		parms.Prop("localPosition", GetShadowPosCenteredAt(pos));
		if(complete != null)
			parms.OnComplete(complete);
		
		return HOTween.To(_transform, duration, parms);
	}
	
	protected void LateUpdate()
	{
		var pos = _transform.localPosition;
		// For example, root y 200 and shadow y -40 give z = -10 + 160/100 = -8.4.
		float z = -10 + (pos.y + _shadow.localPosition.y)/100;
		if(pos.z != z)
		{
			pos.z = z;
			_transform.localPosition = pos;
		}
	}
}
