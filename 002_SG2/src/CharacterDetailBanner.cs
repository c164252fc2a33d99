/*
 * Tracks a banner's open and closing state. Appear constructs the banner and opens it, and Open
 * succeeds only once. Close succeeds only when the banner is open and not already closing, and
 * then calls the will-close handler.
 */
using UnityEngine;


public class CharacterDetailBanner : BaseBanner
{
	public delegate void OnWillCloseHandler();
	public bool isOpen = false;
	public bool isClosing = false;

	protected OnWillCloseHandler _onWillCloseHandler = null;

	public OnWillCloseHandler OnWillCloseDelegate {
		set { _onWillCloseHandler = value; }
	}

	protected UIPanel _infoPanel = null;
	
	protected UIPanel InfoPanel
	{
		get
		{
			if( _infoPanel == null )
			{
				// The component is fetched on first access and cached after that.
				_infoPanel = _transform.GetComponent< UIPanel >();
			}
			return _infoPanel;
		}
	}
	
	
	//========================================================
	// Handle event
	//========================================================
	public override void Appear()
	{
		Construct();
		Open();
	}


	protected virtual bool Open()
	{
		if( isOpen ) { return false; }
		isOpen = true;
		return true;
	}

	public virtual bool Close()
	{
		if( 
			isOpen == false || 
			isClosing == true 
		) {
			return false;
		}

		// Set before the handler runs, so a Close called from inside the handler returns false and
		// does not fire it again.
		isClosing = true;

		// closed event
		if( _onWillCloseHandler != null ) {
			_onWillCloseHandler();
		}

		return true;
	}


	protected override void OnDestroy()
	{
		base.OnDestroy();
	}


	protected override void Disappear()
	{
		// you can change default trasition by Override this
		Destroy( gameObject );
	}
}
