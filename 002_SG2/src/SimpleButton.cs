/*
 * Drives a pressable UI button from press, drag and double-click events. OnPress records the
 * pressed state and starts or stops a coroutine that fires the long-press callback after a
 * real-time delay. It then refreshes the look through UpdateState and calls the press callback and
 * sound in the order playAfterCallback sets. OnDrag can cancel a press once the touch has moved
 * far enough, which suppresses later callbacks and the pressed look. OnConstruct caches the sprite
 * or texture and a "Label" object under the parent, with their starting colours, which UpdateState
 * restores in the normal state.
 */
using UnityEngine;
using System.Collections;

public class SimpleButton : MonoConstructable
{
	// Delegates
	public delegate void OnPressHandler( bool isDown, SimpleButton button );
	/// <summary>
	/// Receives isDown true on press and false on release. It is not called while the current press
	/// is drag-cancelled.
	/// </summary>
	public OnPressHandler OnPressDelegate { get { return _onPressHandler; } set { _onPressHandler = value; } }
	protected OnPressHandler _onPressHandler;

	public delegate bool OnWillLongPressHandler();
	/// <summary>
	/// Asked just before the long-press wait begins; returning false aborts that long press, and
	/// leaving it null lets every long press proceed.
	/// </summary>
	public OnWillLongPressHandler OnWillLongPress;

	public delegate void OnLongPressHandler();
	public OnLongPressHandler OnLongPressDelegate { get { return _onLongPressHandler; } set { _onLongPressHandler = value; } }
	protected OnLongPressHandler _onLongPressHandler;
	protected object _data;
	public object Data { get { return _data; } set { _data = value; } }

	/// <summary>
	/// Set in Start; until then OnEnable and OnDisable skip UpdateState, so the look is not touched
	/// before Start has run Construct.
	/// </summary>
	protected bool _started;

	public delegate void OnDoubleClickHandler( SimpleButton button );

	// Const
	public const float CANCEL_SQR_MAGNITUDE_THRESHOLD = 200f;

	// User parameters
	public bool cancelOnDrag;
	/// <summary>
	/// When true, UpdateState copies the component's enabled flag onto the collider.
	/// </summary>
	public bool applyColliderEnabled = true;

	/// <summary>
	/// Set by OnDrag once the drag passes the threshold and cleared only on the next press-down, so
	/// the release that ends a cancelled drag also skips the callback and sound.
	/// </summary>
	protected bool _isCancelled;

	public string playOnDown;
	public string playOnUp;
	/// <summary>
	/// True calls the press callback before playing the sound; false plays the sound first.
	/// </summary>
	public bool playAfterCallback;
	public UIWidget[] extraBackgroundWidgets;

	public LocalizedStateUISpriteHelper[] localizedStateSprites;
	/// <summary>
	/// Long-press delay in seconds, measured on RealTimeManager.realTime.
	/// </summary>
	protected float _longPressHandlerStartTime = 0.49f;

	/// <summary>
	/// These state names are pushed to every localizedStateSprites entry by UpdateState.
	/// </summary>
	public string pressedStateName = "pressed";
	public string normalStateName = "normal";
	public string disabledStateName = "disabled";

	// Private variable
	protected bool _isPressed;
	protected OnDoubleClickHandler _onDoubleClickHandler;

	// Button appearance set
	protected string _normalSprite;
    /// <summary>
    /// An empty value makes SetSprite keep whatever sprite is shown, so the pressed state then
    /// changes only colours.
    /// </summary>
    public string pressedSprite;

	public Color backgroundNormalColor = new Color( 1f, 1f, 1f, 1f );
	public Color backgroundPressedColor = new Color( 0.8f, 0.8f, 0.8f, 1f );
	public Color labelPressedColor = new Color( 0.8f, 0.8f, 0.8f, 1f );
	public Color backgroundDisabledColor = new Color( 1f, 1f, 1f, 0.5f );
	public Color labelDisabledColor = new Color( 1f, 1f, 1f, 0.5f );

	/// <summary>
	/// Captured from the sprite or texture in OnConstruct or when Sprite or Texture is reassigned;
	/// only when neither exists is the inspector backgroundNormalColor copied here.
	/// </summary>
	protected Color _backgroundNormalColor;
	protected Color _labelNormalColor;
	
	// References
	protected UISprite _sprite;
	protected UILabel _label;
	protected UISysFontLabel _sysFontLabel;
	protected UITexture _texture;
	
	/// <summary>
	/// Runs for one press: it checks OnWillLongPress, waits until realTime reaches start plus
	/// delay, then fires the handler. For example, a press at realTime 10.0 fires on the first
	/// frame with realTime at or past 10.49. It is started and stopped by name so StopCoroutine can
	/// end it on release, drag-cancel or disable.
	/// </summary>
	private System.Collections.IEnumerator OnLoadPressHandlerReady()
	{
		if( OnWillLongPress != null && !OnWillLongPress() )
		{
			yield break;
		}

		var triggerTime = RealTimeManager.realTime + _longPressHandlerStartTime;
		while( RealTimeManager.realTime < triggerTime )
		{
			yield return null;
		}
		
		if( _onLongPressHandler != null )
		{
			_onLongPressHandler();
		}
	}

	protected virtual void OnPress( bool isDown )
	{
		if( enabled == false ) return;

		// A new press clears any cancellation left from the previous drag.
		if( isDown )
		{
			_isCancelled = false;
		}

		_isPressed = isDown;
		// The long-press coroutine only starts if a handler is set at press time.
		if( _onLongPressHandler != null )
		{
			if( isDown )
			{
				StartCoroutine( "OnLoadPressHandlerReady" );
			}
			else
			{
				StopCoroutine( "OnLoadPressHandlerReady" );
			}
		}

		UpdateState();

		// Because the down event has already fired before a drag can cancel, a cancelled press
		// delivers a down callback but no up callback.
		if( _onPressHandler != null && _isCancelled == false )
		{
			if( playAfterCallback )
			{
				_onPressHandler( isDown, this );
				PlaySound( isDown ? playOnDown : playOnUp );
			}
			else
			{
				PlaySound( isDown ? playOnDown : playOnUp );
				_onPressHandler( isDown, this );
			}
		}

	}

	/// <summary>
	/// Cancels only when cancelOnDrag is set and the press is not already cancelled. The total drag
	/// vector's squared length is compared with 200: a 15-unit drag gives 225 and cancels, a
	/// 14-unit drag gives 196 and does not.
	/// </summary>
	protected void OnDrag()
	{
		if( enabled == false ) return;
		if( _isCancelled || cancelOnDrag == false ) return;

		var current = UICamera.currentTouch;
		if( current != null && current.totalDelta.sqrMagnitude > CANCEL_SQR_MAGNITUDE_THRESHOLD )
		{
			_isCancelled = true;
			if( _onLongPressHandler != null )
			{
				StopCoroutine( "OnLoadPressHandlerReady" );
			}
			UpdateState();
		}
	}

	/// <summary>
	/// Write-only; the handler receives this button when a double click arrives while the component
	/// is enabled.
	/// </summary>
	public OnDoubleClickHandler OnDoubleClickDelegate { set { _onDoubleClickHandler = value; } }
	protected virtual void OnDoubleClick()
	{
        if( enabled == false ) return;
		if( _onDoubleClickHandler != null )
		{
			_onDoubleClickHandler( this );
		}
	}
	
	public string NormalSpriteName
	{
		get { return _normalSprite; }
		set { _normalSprite = value; }
	}

	/// <summary>
	/// Assigning a different sprite re-captures its current name and colour as the normal look;
	/// assigning the same instance changes nothing.
	/// </summary>
	public UISprite Sprite
	{
		get { return _sprite; }
		set
		{
			if( _sprite != value )
			{
				_sprite = value;
				if( _sprite != null )
				{
					_normalSprite = _sprite.spriteName;
					_backgroundNormalColor = _sprite.color;
				}
			}
		}
	}

	public UILabel Label 
	{
		get { return _label; }
	}

	public UISysFontLabel SysFontLabel
	{
		get { return _sysFontLabel; }
	}

	/// <summary>
	/// Like Sprite, but only the colour is captured since textures have no sprite name.
	/// </summary>
	public UITexture Texture
	{
		get { return _texture; }
		set 
		{
			if( _texture != value )
			{
				_texture = value;
				if( _texture != null )
				{
					_backgroundNormalColor = _texture.color;
				}
			}
		}
	}

	/// <summary>
	/// A UISprite is preferred over a UITexture; with neither, the inspector normal colour is used.
	/// For the label, a UILabel is preferred over a UISysFontLabel, and a missing parent or "Label"
	/// object leaves both null.
	/// </summary>
	protected override bool OnConstruct()
	{
		_sprite = GetComponent<UISprite>();
		if( _sprite != null )
		{
			_normalSprite = _sprite.spriteName;
			_backgroundNormalColor = _sprite.color;
		}
		else
		{
			_texture = GetComponent<UITexture>();
			if( _texture != null )
			{
				_backgroundNormalColor = _texture.color;
			}
			else
			{
				_backgroundNormalColor = backgroundNormalColor;
			}
		}

		if (transform.parent != null)
			{
				var tmpTx = transform.parent.Find( "Label" );
				if( tmpTx != null )
				{
					_label = tmpTx.GetComponent<UILabel>();
					if( _label != null )
					{
						_labelNormalColor = _label.color;
					}
					else
					{
						_sysFontLabel = tmpTx.GetComponent<UISysFontLabel>();
						if( _sysFontLabel != null )
						{
							_labelNormalColor = _sysFontLabel.color;
						}
					}
				}
			}

		return true;
	}

	public void Start()
	{
		_started = true;
		ForceUpdate();
	}

	/// <summary>
	/// Runs Construct before UpdateState so the cached references and normal colours exist when the
	/// look is applied.
	/// </summary>
	public override void ForceUpdate()
	{
		Construct();
		UpdateState();
	}

	/// <summary>
	/// Picks one of three looks: pressed sprite and colours while pressed and not cancelled, normal
	/// sprite and captured colours otherwise, and the normal sprite with disabled colours and state
	/// name when the component is disabled.
	/// </summary>
	protected void UpdateState()
	{
		if( applyColliderEnabled && enabled != collider.enabled )
		{
			collider.enabled = enabled;
		}

		if( enabled )
		{
			if( _isPressed && _isCancelled == false )
			{
				SetSprite( pressedSprite );
				SetLocalizedStateSprites( pressedStateName );
				SetColor( backgroundPressedColor, labelPressedColor );
			}
			else
			{
				SetSprite( _normalSprite );
				SetLocalizedStateSprites( normalStateName );
				SetColor( _backgroundNormalColor, _labelNormalColor );
			}
		}
		else
		{
			SetSprite( _normalSprite );
			SetLocalizedStateSprites( disabledStateName );
			SetColor( backgroundDisabledColor, labelDisabledColor );
		}
	}

	protected virtual void OnEnable()
	{
		if( _started )
		{
			UpdateState();
		}
	}

	/// <summary>
	/// Clearing the pressed flag and stopping the long press keeps a re-enabled button from showing
	/// pressed or firing a stale long press.
	/// </summary>
	protected virtual void OnDisable()
	{
		_isPressed = false;
		if( _onLongPressHandler != null )
		{
			StopCoroutine( "OnLoadPressHandlerReady" );
		}
		if( _started )
		{
			UpdateState();
		}
	}

	/// <summary>
	/// The sprite takes priority over the texture and the UILabel over the system-font label; every
	/// extra background widget gets the background colour.
	/// </summary>
	protected void SetColor( Color backgroundColor, Color labelColor )
	{
		if( _sprite != null )
		{
			_sprite.color = backgroundColor;
		}
		else if( _texture != null )
		{
			_texture.color = backgroundColor;
		}

		if( extraBackgroundWidgets != null && extraBackgroundWidgets.Length > 0 )
		{
			foreach( var widget in extraBackgroundWidgets )
			{
				widget.color = backgroundColor;
			}
		}
		if( _label != null )
		{
			_label.color = labelColor;
		}
		else if( _sysFontLabel != null )
		{
			_sysFontLabel.color = labelColor;
		}
	}
	
	/// <summary>
	/// A null or empty name is ignored; otherwise the sprite is swapped and MakePixelPerfect
	/// resizes the widget to the new sprite.
	/// </summary>
	protected void SetSprite( string spriteName )
	{
		if( _sprite != null )
		{
			if( string.IsNullOrEmpty( spriteName ) == false )
			{
				_sprite.spriteName = spriteName;
				_sprite.MakePixelPerfect();
			}
		}
	}

	/// <summary>
	/// Null entries in the array are skipped.
	/// </summary>
	protected void SetLocalizedStateSprites( string state )
	{
		if( localizedStateSprites != null && localizedStateSprites.Length > 0 )
		{
			foreach( var ls in localizedStateSprites )
			{
				if( ls != null )
				{
					ls.state = state;
					ls.UpdateSpriteName();
				}
			}
		}

	}

	/// <summary>
	/// A null or empty clip name plays nothing; otherwise the clip plays at volume 1, pitch 1 and
	/// repeat count 0.
	/// </summary>
	protected void PlaySound( string clipName )
	{
		if( string.IsNullOrEmpty( clipName ) == false )
		{
			SoundManager.Instance.PlaySE( clipName, 1f, 1f, 0 );
		}
	}
}
