/*
 * Drives a scrolling UITableGrid of character thumbnails from a private copy of a
 * UserCharacterProxy list. Setup copies the list, hooks the grid's cell callbacks and initializes
 * the grid with the count. The grid then asks, by index into that list, for ids, preloads, cached
 * loads, frame-delayed loads, cancellations and unloads, and this class passes thumbnails on
 * through its three events. The _isLoading and _loadingKey pair allows one delayed load at a time
 * and is cleared by completion, by a grid cancel or by Unload. The resize and scroll helpers
 * forward to the grid and its scrollbars.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SG2;

public class DeckBox : MonoConstructable
{
	public delegate void OnDidLoadCharacterHandler(CharacterThumb thumb);
	public delegate void OnDidPreloadCharacterHandler(int key, CharacterThumb thumb);
	public delegate void OnDidUnloadCharacterHandler(CharacterThumb thumb);

	public event OnDidPreloadCharacterHandler OnDidPreloadCharacter;
	public event OnDidLoadCharacterHandler OnDidLoadCharacter;
	public event OnDidUnloadCharacterHandler OnDidUnloadCharacter;

	public GameObject characterThumbPrefab;
	public SimpleButton sortButton;

	protected Vector3 _thumbColliderCenter;
	protected UITableGrid _grid;
	/// <summary>
	/// True while LoadCharacterTask runs; OnWillLoadCell reports false meanwhile, so only one
	/// delayed load is in flight.
	/// </summary>
	protected bool _isLoading;
	/// <summary>
	/// Key of the load in flight, set back to -1 once it ends or is cancelled; Unload reports it to
	/// the grid when cancelling.
	/// </summary>
	protected int _loadingKey;
	protected List<UserCharacterProxy> _characterProxies;
	protected CharacterSorter _sorter;

	public LocalizedUISysFontLabelHelper characterMaxCounter;
	public LocalizedUISysFontLabelHelper characterCurrentCounter;


	public List<UserCharacterProxy> CharacterProxies { get { return _characterProxies; } }

	public CharacterSorter Sorter
	{
		get { return _sorter; }
		set { _sorter = value; }
	}

	public CharacterThumb.ParameterType SortParameterType
	{
		get 
		{
			// Thumbnails show the sorter's parameter, or Level when no sorter is set.
			if (_sorter != null)
			{
				return _sorter.GetParameterType();
			}
			return CharacterThumb.ParameterType.Level;
		}
	}

	protected override bool OnConstruct()
	{
		Transform grid = transform.Find("Contents/Grid");
		if (grid != null)
		{
			_grid = grid.GetComponent<UITableGrid>();
		}

		// thumbnails are capable to be clicked in back of a stone.
		_thumbColliderCenter = new Vector3(0.0f, 0.0f, 10.0f);

		return true;
	}

	protected void OnDestroy()
	{
		// Unload runs before the handlers are removed, so a pending load is cancelled and the
		// cells are cleared while the grid is still wired.
		Unload();

		if (_grid != null)
		{
			_grid.OnPreloadCell -= OnPreloadCell;
			_grid.OnWillLoadCell -= OnWillLoadCell;
			_grid.OnLoadCell -= OnLoadCell;
			_grid.OnWillLoadCacheCell -= OnWillLoadCacheCell;
			_grid.OnLoadCacheCell -= OnLoadCacheCell;
			_grid.OnCancelLoadCell -= OnCancelLoadCell;
			_grid.OnUnloadCell -= OnUnloadCell;
		}
	}

	// Unloads all loaded data.
	public void Unload()
	{
		if (_isLoading)
		{
			// Stops the coroutine and tells the grid which key was cancelled before the displayed
			// cells are cleared.
			CancelLoadCharacterTask();
		}

		if (_grid != null)
		{
			_grid.ClearDisplayCell(true);
		}
	}

	public override void ForceUpdate()
	{
		if (_grid != null) { _grid.ForceUpdate(); }
	}

	// Sort character by sorted method which sets properties to eack characters
	public void SortCharacters()
	{
		if (_sorter == null)
		{
			return;
		}

		// Only reorders the list and does not touch the grid; the cell callbacks read whatever
		// order the list has when they run.
		_characterProxies.Sort(_sorter);
	}

	// Configures
	public void Setup(IList<UserCharacterProxy> characterProxies)
	{
		// Because the list is copied, later changes to the caller's list do not reach the grid.
		_characterProxies = new List<UserCharacterProxy>(characterProxies);
		
		// Do grid setup
		if (_grid != null)
		{
			// Each handler is removed before being added, so calling Setup again does not register
			// it twice.
			_grid.OnWillLoadCacheCell -= OnWillLoadCacheCell;
			_grid.OnWillLoadCacheCell += OnWillLoadCacheCell;
			_grid.OnPreloadCell -= OnPreloadCell;
			_grid.OnPreloadCell += OnPreloadCell;
			_grid.OnWillLoadCell -= OnWillLoadCell;
			_grid.OnWillLoadCell += OnWillLoadCell;
			_grid.OnLoadCell -= OnLoadCell;
			_grid.OnLoadCell += OnLoadCell;
			_grid.OnLoadCacheCell -= OnLoadCacheCell;
			_grid.OnLoadCacheCell += OnLoadCacheCell;
			_grid.OnCancelLoadCell -= OnCancelLoadCell;
			_grid.OnCancelLoadCell += OnCancelLoadCell;
			_grid.OnUnloadCell -= OnUnloadCell;
			_grid.OnUnloadCell += OnUnloadCell;
			_grid.Initialize(characterProxies.Count, characterThumbPrefab);
		}

		// Sorts by deckSort
		if (_sorter != null)
		{
			_characterProxies.Sort(_sorter);
		}
	}

	public void DeckBoxResizeHeight(float resizeHeight)
	{
		// The outline, scrollbar background and clip range all take the same relative height; each
		// is skipped if its child is missing, but a child that is present must carry the expected
		// component.
		Transform outline = _transform.Find("Outline");
		if (outline != null)
		{
			UIStretchEx stretch = outline.GetComponent<UIStretchEx>();
			stretch.relativeSize.y = resizeHeight;
			stretch.ForceUpdate();
		}

		Transform scrollbar = _transform.Find("ScrollBar/Background");
		if (scrollbar != null)
		{
			UIStretchEx stretch = scrollbar.GetComponent<UIStretchEx>();
			stretch.relativeSize.y = resizeHeight;
			stretch.ForceUpdate();
		}

		Transform grid = _transform.Find("Contents/Grid");
		if (grid != null)
		{
			UIPanelClipRangeAdapt panelClip = grid.GetComponent<UIPanelClipRangeAdapt>();
			panelClip.relativeSize.y = resizeHeight;
			panelClip.ForceUpdate();
		}

		if (grid != null && _grid != null)
		{	
			UIPanel panel = grid.GetComponent<UIPanel>();
			if (panel != null)
			{
				// Columns per line follow the panel's clip width, rounded down: a clip width of
				// 620 with cellWidth 100 gives 6.
				_grid.maxPerLine = (int)(panel.clipRange.z / _grid.cellWidth);
			}
			// Displayed cells are cleared with false, unlike the true used by Unload, before the
			// grid is forced to update.
			_grid.ClearDisplayCell(false);
			_grid.ForceUpdate();
		}
	}
	
	public void ResetScrollPosition()
	{
		if (_grid != null)
		{
			_grid.ResetScrollPosition();
		}
	}

	public IEnumerator Load()
	{
		yield break;

	}

	public void AdjustVisibleLine()
	{
		if (_grid != null) {_grid.AdjustVisibleLine();}
	}

	protected uint OnWillLoadCacheCell(int index)
	{
		// A null proxy reports id 0 to the grid.
		if (_characterProxies[index] != null)
		{
			return _characterProxies[index].characterId;
		}
		return 0;
	}

	protected void OnPreloadCell(int key, GameObject go)
	{
		if (OnDidPreloadCharacter != null)
		{
			CharacterThumb thumb = go.GetComponent<CharacterThumb>();
			OnDidPreloadCharacter(key, thumb);
		}
	}
	
	protected bool OnWillLoadCell()
	{
		return !_isLoading;
	}
	
	protected void OnLoadCell(int key, GameObject go, UITableGrid.OnLoadCellCompleteHandler complete)
	{
		if (_characterProxies != null)
		{
			// With no list yet, nothing starts and complete is never called.
			StartCoroutine(LoadCharacterTask(key, go, complete));
		}
	}

	protected void OnLoadCacheCell(int key, GameObject go, UITableGrid.OnLoadCacheCellCompleteHandler complete)
	{
		// Cached cells load at once with noUnload set to true, and complete is called within the
		// same call.
		LoadCharacter(_characterProxies[key], go, true);
		if (complete != null)
		{
			complete(_characterProxies[key].characterId);
		}
	}
	
	protected void OnCancelLoadCell(int key, GameObject go)
	{
		// StopAllCoroutines ends every coroutine on this component, not only the load; the grid
		// started this cancel, so it is not notified back.
		base.StopAllCoroutines();
		_loadingKey = -1;
		_isLoading = false;
	}
	
	protected void OnUnloadCell(int key, GameObject go)
	{
		UnloadCharacter(_characterProxies[key], go);
	}

	public float GetHorizontalScrollValue()
	{
		// Returns 0 when there is no grid or no horizontal scrollbar.
		float value = 0.0f;
		if (_grid != null && _grid.xScrollBar != null)
		{
			value = _grid.xScrollBar.scrollValue;
		}
		return value;
	}

	public void SetHorizontalScrollValue(float value)
	{
		if (_grid != null && _grid.xScrollBar != null)
		{
			// Changing the horizontal value also realigns the grid's visible lines.
			_grid.xScrollBar.scrollValue = value;
			_grid.AdjustVisibleLine();
		}
	}

	public float GetVerticalScrollValue()
	{
		float value = 0.0f;
		if (_grid != null && _grid.yScrollBar != null)
		{
			value = _grid.yScrollBar.scrollValue;
		}
		return value;
	}

	public void SetVerticalScrollValue(float value)
	{
		if (_grid != null && _grid.yScrollBar != null)
		{
			_grid.yScrollBar.scrollValue = value;
		}
	}

	private IEnumerator LoadCharacterTask(int key, GameObject go, UITableGrid.OnLoadCellCompleteHandler complete)
	{
		_isLoading = true;
		_loadingKey = key;

		// The load runs on the next frame; the flags set above make OnWillLoadCell refuse other
		// loads until it finishes.
		yield return null;

		LoadCharacter(_characterProxies[key], go, false);
		// complete receives the character id only when the proxy exists; a null proxy is still
		// passed to the thumbnail.
		if (complete != null && _characterProxies[key] != null)
		{
			complete(_characterProxies[key].characterId);
		}
	
		_loadingKey = -1;
		_isLoading = false;
	}

	private void CancelLoadCharacterTask()
	{
		base.StopAllCoroutines();
		if (_grid != null)
		{
			_grid.NotificationLoadCanceled(_loadingKey);
		}
		_loadingKey = -1;
		_isLoading = false;
	}

	private void LoadCharacter(UserCharacterProxy character, GameObject go, bool noUnload)
	{
		CharacterThumb thumb = go.GetComponent<CharacterThumb>();
		LoadCharacterThumb(thumb, character, noUnload);

		// A UITableGridDraggable linked to this grid is added to the Character child only once;
		// reused cells keep the one they already have.
		Transform buttonCollider = go.transform.Find("Character");
		if (buttonCollider != null)
		{
			UITableGridDraggable gridDraggable = buttonCollider.GetComponent<UITableGridDraggable>();
			if (gridDraggable == null)
			{
				gridDraggable = buttonCollider.gameObject.AddComponent<UITableGridDraggable>();
				gridDraggable.grid = _grid;
			}
		}

		if (OnDidLoadCharacter != null)
		{
			OnDidLoadCharacter(thumb);
		}
	}
	
	private void LoadCharacterThumb(CharacterThumb thumb, UserCharacterProxy character, bool noUnload)
	{
		thumb.ButtonCollider.center = _thumbColliderCenter;
		thumb.LoadCharacter(character, null, true, SortParameterType, noUnload);
	}

	private void UnloadCharacter(UserCharacterProxy character, GameObject go)
	{
		CharacterThumb thumb = go.GetComponent<CharacterThumb>();
		

		if (OnDidUnloadCharacter != null)
		{
			OnDidUnloadCharacter(thumb);
		}
	}
}
