/*
 * Keeps an enemy's row of status icons in step with the icon types passed to SetIcon. Each icon is
 * an Element that pairs a UISprite and its animator with a slot number. Hidden Elements keep their
 * GameObject with type None and slot -1, and are reused before a new one is created. SetIcon
 * animates out icons whose type is no longer listed and adds listed types not yet shown. A new
 * icon goes right after the last icon of its IconGroupType, or else at the end, pushing later
 * slots back; removals pull them forward once the hide animation ends, and MoveElement turns slots
 * into positions that wrap every sideMaxCount icons.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UIEnemyStatusIcon : MonoBehaviour
{
	/// <summary>
	/// どのカテゴリーのアイコンか（どの演出として表示するアイコンか）
	/// </summary>
	protected enum IconGroupType
	{
		ReductionDamage,	//ガード． 0
		Reflection,			//	反射．1
		Absorption,			//	武装解除．2
		Invincible,			//	無敵．3
		BoostAttack,		//	攻撃バフ．4
		Other,				//	その他．5
		/// <summary>
		/// Marks hidden Elements and icon types that map to no group.
		/// </summary>
		None
	}


	/// <summary>
	/// アイコンの表示に利用するUIAtlas
	/// </summary>
	public UIAtlas statusIconAtlas = null;

	/// <summary>
	/// 1番（０個目）のアイコンの位置
	/// </summary>
	public Vector3 firstPos = new Vector3( 0f ,  30f, 0f );

	/// <summary>
	/// 一行に並ぶアイコンの最大数
	/// </summary>
	public int sideMaxCount = 4;

	/// <summary>
	/// アイコンオブジェクト間の横の間隔
	/// </summary>
	public float offsetX = -27f;

	/// <summary>
	/// アイコンオブジェクト間の縦の間隔
	/// </summary>
	public float offsetY = 40f;

	/// <summary>
	/// アイコンオブジェクトの配列
	/// </summary>
	protected List< Element > _elementList = new List< Element>();

	/// <summary>
	/// すべてのアイコンを非表示にする
	/// </summary>
	public void Reset()
	{
		// Hides every icon at once, without animation or re-packing; the GameObjects stay in the
		// list for reuse.
		if( 0 < _elementList.Count )
		{
			for( int i=0; i<_elementList.Count; i++ )
			{
				RemoveElement( _elementList[i] );
			}
		}
	}

	/// <summary>
	/// 引数のスキル演出に適切なアイコンを表示させる
	/// </summary>
	/// <param name="iconTypeList">スキルの演出をする合計一致のリスト</param>
	public void SetIcon( List<EnemySkillStatusIconType> iconTypeList )
	{
		if( null == iconTypeList )
		{
			// A null list counts as empty, so every visible icon is animated out.
			iconTypeList = new List<EnemySkillStatusIconType>(0);
		}

		// 存在しているアイコンオブジェクトをチェックし、必要のないものは削除する
		for( int i=0; i<_elementList.Count; i++ )
		{
			// Hidden Elements are skipped; a visible one is removed unless its type appears in the
			// new list.
			bool removeFlag = ( EnemySkillStatusIconType.None != _elementList[i].iconType );
			if( removeFlag )
			{
				for( int j=0; j<iconTypeList.Count; j++ )
				{
					if( _elementList[i].iconType == iconTypeList[j] )
					{
						removeFlag = false;
						break;
					}
				}
			}

			if( removeFlag )
			{
				// The Element keeps its type and slot until the hide animation finishes. Meanwhile
				// AddIcon cannot reuse it, and its slot still counts when placing new icons.
				RemoveIcon( _elementList[i] );
			}
		}
		
		// 新規のアイコンを挿入する
		for( int i=0; i<iconTypeList.Count; i++ )
		{
			// AddIcon sets the type synchronously, so a type listed twice is added only once: the
			// second pass finds the Element the first one filled.
			bool isInsert = true;
			for( int j=0; j<_elementList.Count; j++ )
			{
				if( iconTypeList[i] == _elementList[j].iconType )
				{
					isInsert = false;
					break;
				}
			}

			if( isInsert )
			{
				AddIcon( iconTypeList[i] );
			}
		}
	}

	/// <summary>
	/// アイコンを非表示にする
	/// </summary>
	/// <param name="e">非表示にする要素</param>
	protected void RemoveIcon( Element e )
	{
		// After the hide, later icons are shifted forward while e.number still holds the freed
		// slot. Clearing it first would make FitElements shift every visible icon, since all slots
		// exceed -1.
		e.animater.HideAnimation(
			delegate() {
				FitElements( e.number );
				RemoveElement( e );
			}
		);
	}
	
	/// <summary>
	/// アイコンを表示する
	/// </summary>
	/// <param name="iconType">表示するアイコンの種類</param>
	protected void AddIcon( EnemySkillStatusIconType iconType )
	{
		// 挿入位置を決める
		int insertNum = GetInsertNumber( iconType );
		
		// 表示されていないUISpriteのオブジェクトがあれば利用する
		for( int i=0; i<_elementList.Count; i++ )
		{
			// Hidden Elements are reused before a new GameObject is built.
			if( EnemySkillStatusIconType.None == _elementList[i].iconType )
			{
				SetElement( _elementList[i], insertNum,  iconType );

				{
					_elementList[i].animater.InitAnimation( 0.2f );
				}

				return;
			}
		}
		
		// 新規のUISpriteオブジェクトを生成
		GameObject  obj = new GameObject("icon" + _elementList.Count );
		// The new icon takes this object's layer and parent so it is rendered and positioned with
		// the others.
		obj.layer = gameObject.layer;
		obj.transform.parent = gameObject.transform;

		UISprite sprite = obj.AddComponent< UISprite >();
		{
			sprite.atlas = statusIconAtlas;
		}

		UIEnemyStatusIconAnimater animater = obj.AddComponent< UIEnemyStatusIconAnimater >();

		Element newElement = new Element();
		_elementList.Add( newElement );

		newElement.sprite = sprite;
		newElement.animater = animater;
		SetElement( newElement, insertNum, iconType  );

			// Uses the same 0.2 s intro as the reuse path.
			newElement.animater.InitAnimation( 0.2f );

	}

	/// <summary>
	/// 表示する要素の初期設定
	/// </summary>
	protected void SetElement( Element e, int num, EnemySkillStatusIconType iconType )
	{
		// Later icons are shifted back first, so the requested slot is free before this Element
		// moves into it without animation.
		StepBackElements( num );

		IconGroup g = GetIconGroup( iconType );
		e.sprite.spriteName = g.spriteName;
		e.sprite.MakePixelPerfect();
		e.sprite.enabled = true;
		e.iconType = iconType;
		e.group = g.group;
		// The default scale is recorded after MakePixelPerfect so the animator works from the
		// sprite's native size.
		e.animater.SetDefaultScale( e.sprite.transform.localScale );
		
		MoveElement( e, num, false, 0 );
	}

	/// <summary>
	/// 非表示にする要素の初期設定
	/// </summary>
	protected void RemoveElement( Element e )
	{
		e.animater.KillAnimation();
		e.sprite.enabled = false;
		e.iconType = EnemySkillStatusIconType.None;
		e.group = IconGroupType.None;
		// Slot -1 keeps hidden Elements out of StepBackElements and FitElements, whose thresholds
		// are never below 0 when called from this class.
		e.number = -1;
	}

	/// <summary>
	/// UISpriteの位置を移動させる
	/// </summary>
	/// <param name="e">移動対象の要素</param>
	/// <param name="num">移動先の番号</param>
	/// <param name="isAnimation">移動時にアニメーションをするかどうか</param>
	/// <param name="delay">アニメーションする場合の開始の遅延</param>
	protected void MoveElement( Element e, int num, bool isAnimation, float delay = 0f )
	{
		// 移動先の位置を計算する
		int fromNum = e.number;
		e.number = num;
		// With the defaults (firstPos y 30, offsetX -27, offsetY 40, sideMaxCount 4), slot 5 gives
		// row 1, x = -135 + 108 = -27 and y = 70. That is the second icon of the second row: icons
		// run leftwards and rows stack upwards.
		int linefeedNum = Mathf.FloorToInt( (float)num / (float)sideMaxCount );

		Vector3 fromPos = firstPos;
		fromPos.x = e.sprite.transform.localPosition.x;
		fromPos.y = e.sprite.transform.localPosition.y;
		Vector3 toPos = firstPos;
		toPos.x  = firstPos.x + ( offsetX * num ) - ( offsetX * sideMaxCount * linefeedNum );
		toPos.y  = firstPos.y + ( offsetY * linefeedNum );
		// When the slot changes rows, the slide starts just outside the destination row. Moving to
		// a later slot enters from one step right of slot 0 (x +27 with the defaults); moving to
		// an earlier slot enters from one step past the row's last icon (x -108).
		if( fromPos.y != toPos.y )
		{
			if( fromNum < num ) {
				fromPos.x  = firstPos.x + ( offsetX * -1 );
			}
			else{
				fromPos.x  = firstPos.x + ( offsetX * sideMaxCount );
			}
			fromPos.y  = toPos.y;
		}

		if( isAnimation )
		{
			e.animater.SlideAnimation( fromPos, toPos, delay );
		}
		else{
			// Without animation, the icon jumps straight to its slot.
			e.animater.SetPosition( toPos );
		}
	}

	/// <summary>
	/// 表示されているアイコンを１つ後ろにずらす
	/// </summary>
	/// <param name="newNum">挿入するアイコンの番号</param>
	protected void StepBackElements( int newNum )
	{
		for( int i=0; i<_elementList.Count; i++ )
		{
			// Every visible icon at or after the insert slot moves back one: with icons in slots
			// 0, 1 and 2 and an insert at 1, the old 1 and 2 slide to 2 and 3.
			if( newNum <= _elementList[i].number )
			{
				MoveElement( _elementList[i], _elementList[i].number+1, true );
			}
		}
	}

	/// <summary>
	/// 表示されているアイコンを１つ前にずらす
	/// </summary>
	/// <param name="removeNum">削除したアイコンの番号</param>
	protected void FitElements( int removeNum )
	{
		for( int i=0; i<_elementList.Count; i++ )
		{
			if( removeNum < _elementList[i].number )
			{
				// Closes the gap left at removeNum, starting 0.1 s later.
				MoveElement( _elementList[i], _elementList[i].number-1, true, 0.1f );
			}
		}
	}

	/// <summary>
	/// 新規のアイコンをどの位置に挿入するかを計算する
	/// </summary>
	/// <param name="iconType">挿入するアイコン</param>
	/// <returns>挿入位置</returns>
	protected int GetInsertNumber( EnemySkillStatusIconType iconType )
	{
		// Both counters start at -1. existCount ends at the number of shown icons minus one, and
		// existSameGroupCount at the highest slot in the new icon's group, or -1 if there is none.
		int existCount = -1;
		int existSameGroupCount = -1;
		for( int i=0; i<_elementList.Count; i++ )
		{
			if( EnemySkillStatusIconType.None != _elementList[i].iconType )
			{
				existCount++;
			}

			if( GetIconGroup(iconType).group == _elementList[i].group && existSameGroupCount < _elementList[i].number )
			{
				existSameGroupCount = _elementList[i].number;
			}
		}

		// Take slots 0 ReductionDamage, 1 Reflection and 2 Other: a new Reflection type goes to 2
		// and pushes Other to 3, while Invincible, with no group present, goes to 3 at the end.
		if( -1 != existSameGroupCount )
		{
			return existSameGroupCount + 1;
		}
		else 
		{
			return ( existCount + 1 );	// 現存数より１つ大きい位置にする
		}
	}

	/// <summary>
	/// アイコンの種類から適切な情報を返す
	/// </summary>
	/// <param name="iconType">アイコンの種類</param>
	/// <returns>アイコンに関わる情報</returns>
	protected IconGroup GetIconGroup( EnemySkillStatusIconType iconType )
	{
		// Types that no case assigns keep group None.
		IconGroup ret = new IconGroup();
		ret.group = IconGroupType.None;
		ret.spriteName = string.Empty;

		// アイコンの設定
		switch( iconType )
		{
		case EnemySkillStatusIconType.None:
			ret.group = IconGroupType.None;
			ret.spriteName = string.Empty;
			break;

		case EnemySkillStatusIconType.ReductionDamageGun:
			ret.group = IconGroupType.ReductionDamage;
			ret.spriteName = "battleStatus_orange_1_S";
			break;
		case EnemySkillStatusIconType.ReductionDamageSword:
			ret.group = IconGroupType.ReductionDamage;
			ret.spriteName = "battleStatus_blue_1_S";
			break;
		case EnemySkillStatusIconType.ReductionDamageBit:
			ret.group = IconGroupType.ReductionDamage;
			ret.spriteName = "battleStatus_purple_1_S";
			break;
		case EnemySkillStatusIconType.ReductionDamageShield:
			break;

		case EnemySkillStatusIconType.ReflectionGun:
			ret.group = IconGroupType.Reflection;
			ret.spriteName = "battleStatus_orange_2_S";
			break;
		case EnemySkillStatusIconType.ReflectionSword:
			ret.group = IconGroupType.Reflection;
			ret.spriteName = "battleStatus_blue_2_S";
			break;
		case EnemySkillStatusIconType.ReflectionBit:
			ret.group = IconGroupType.Reflection;
			ret.spriteName = "battleStatus_purple_2_S";
			break;
		case EnemySkillStatusIconType.ReflectionShield:
			break;

		case EnemySkillStatusIconType.AbsorptionGun:
			ret.group = IconGroupType.Absorption;
			ret.spriteName = "battleStatus_orange_3_S";
			break;
		case EnemySkillStatusIconType.AbsorptionSword:
			ret.group = IconGroupType.Absorption;
			ret.spriteName = "battleStatus_blue_3_S";
			break;
		case EnemySkillStatusIconType.AbsorptionBit:
			ret.group = IconGroupType.Absorption;
			ret.spriteName = "battleStatus_purple_3_S";
			break;
		case EnemySkillStatusIconType.AbsorptionShield:
			break;
		case EnemySkillStatusIconType.Invincible:
			ret.group = IconGroupType.Invincible;
			ret.spriteName = "battleStatus_invincible_S";
			break;
		case EnemySkillStatusIconType.BoostAttack:
			ret.group = IconGroupType.Other;
			ret.spriteName = "battleStatus_pow_S";
			break;
		case EnemySkillStatusIconType.Heal:
			ret.group = IconGroupType.Other;
			ret.spriteName = "battleStatus_hp_S";
			break;
		case EnemySkillStatusIconType.ReductionSkillEffect:
			ret.group = IconGroupType.Other;
			ret.spriteName = "battleStatus_vitalGuard_S";
			break;
		}

		return ret;
	}

	/// <summary>
	/// 表示用の要素
	/// </summary>
	protected class Element
	{
		public UISprite sprite;
		/// <summary>
		/// Slot index in display order; -1 while hidden.
		/// </summary>
		public int number;
		/// <summary>
		/// None marks an Element as free for reuse.
		/// </summary>
		public EnemySkillStatusIconType iconType;
		public IconGroupType group;
		public UIEnemyStatusIconAnimater animater;
	}

	/// <summary>
	/// アイコン情報を取得する為の情報
	/// </summary>
	protected class IconGroup
	{
		public IconGroupType group;
		public string spriteName;
	}
}
