/*
 * Turns a button into a tappable ability icon. OnConstruct hooks the SimpleButton on the same
 * GameObject to OnPressIcon and starts in detail-popup mode. SetAbilityInfo stores the ability and
 * the press flags, and can switch the icon to calling an outside handler. On release, OnPressIcon
 * either opens the ability detail popup or passes the stored ability to that handler.
 */
using UnityEngine;



/// <summary>
/// 汎用アビリティアイコンクラス
/// </summary>
public class AbilityIcon : MonoConstructable
{
	/// <summary>
	/// アビリティ情報
	/// </summary>
	protected SG2.IMasterCharacterAbility targetAbilityData;

	/// <summary>
	/// アイコンタッチ時の挙動の設定
	/// </summary>
	public enum IconPressEventType{
		DetailPopup,	/// <summary>アイコンをタッチした際にポップアップを表示する</summary>
		OutsideFunction	/// <summary>アイコンをタッチした際に外部指定した関数を呼び出す</summary>
	}
	/// <summary>
	/// アイコンタッチ時の挙動の設定
	/// </summary>
	protected IconPressEventType iconPressEventType;
	/// <summary>
	/// アイコンタッチ時に外部を呼び出す際に設定される関数のデリゲート
	/// </summary>
	public delegate void OnPressIconDelegate(SG2.IMasterCharacterAbility abilityData);
	/// <summary>
	/// iconPressEventTypeが OutsideFunction の際に設定されるデリゲート
	/// </summary>
	protected OnPressIconDelegate onPressIconHandler;

	protected bool hasParentPopup;
	/// <summary>
	/// False until SetAbilityInfo passes true, so presses are ignored before the icon is
	/// configured.
	/// </summary>
	protected bool isEnablePushEvent;

	//-------------------------------------------

	protected override bool OnConstruct()
	{
		base.OnConstruct();

		// 登録されているボタンが押された際のイベント設定
		if( this.gameObject != null )
		{
			SimpleButton button = this.gameObject.GetComponent<SimpleButton>();
			// Assumes the GameObject carries a SimpleButton; the handler is added, not assigned,
			// so other listeners keep firing.
			button.OnPressDelegate += OnPressIcon;
		}

		iconPressEventType = IconPressEventType.DetailPopup;

		return true;
	}

	/// <summary>
	/// アビリティ情報を設定する
	/// </summary>
	public void SetAbilityInfo( SG2.IMasterCharacterAbility abilityData, bool i_hasParentPopup, bool i_isEnablePushEvent , OnPressIconDelegate onPressEvent )
	{
		targetAbilityData = abilityData;

		hasParentPopup = i_hasParentPopup;
		isEnablePushEvent = i_isEnablePushEvent;

		UISprite columnSprite = this.gameObject.GetComponent<UISprite>();
		if( columnSprite != null ){
			columnSprite.depth = 10;
		}
		
		// 外部イベント指定
		if( onPressEvent != null ){
			// A null handler leaves the current mode and handler unchanged rather than resetting
			// them to the popup.
			iconPressEventType = IconPressEventType.OutsideFunction;
			onPressIconHandler = onPressEvent;
		}
	}

	/// <summary>
	/// アイコンがタッチされた際の関数
	/// </summary>
	protected void OnPressIcon(bool isDown, SimpleButton button)
	{
		// Acts on release only, and only when the button is enabled and pushes were allowed in
		// SetAbilityInfo.
		if (!isDown && button.enabled && isEnablePushEvent)
		{

			// タッチ時の挙動がポップアップ表示の場合
			if ( iconPressEventType == IconPressEventType.DetailPopup){
				FlexiblePopup popup = ScreenController.Instance.CreateAbilityDetailPopup(targetAbilityData, hasParentPopup);
				popup.Show();
			}
			// タッチ時の挙動が外部関数を呼び出し
			else if ( iconPressEventType == IconPressEventType.OutsideFunction
			         && onPressIconHandler != null )
			{
				// 外部のデリゲート実行
				onPressIconHandler( targetAbilityData );
			}
		}
	}

	/// <summary>
	/// タッチ時に呼ばれる別関数を設定する
	/// </summary>
	public void SetOnPressEvent( OnPressIconDelegate onPressEvent ){
		// Replaces the handler without changing the mode, so in DetailPopup mode this handler is
		// not called.
		onPressIconHandler = onPressEvent;
	}
}
