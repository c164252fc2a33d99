/*
 * Makes an effect overlay follow a puzzle cell's x and y each frame while keeping its own z. Its
 * alpha blinks with PuzzleController.DanagerZoneAnimateBlinkAlpha.
 */
using UnityEngine;

public class UIPuzzleCellEffect : MonoBehaviour
{
	private UIPuzzleCell  _syncCell;
	private UISprite      _sprite;
	private PuzzleController _puzzleCtrl;
	
	protected void Awake()
	{
		// QuestController.Instance must exist when this awakes.
		_puzzleCtrl  = QuestController.Instance.puzzle;
		_sprite      = GetComponent<UISprite>();
	}
	
	
	protected void Start()
	{
		
	}
	
	
	protected void LateUpdate()
	{
		// Until Setup gives it a cell, the overlay neither moves nor blinks.
		if (_syncCell != null) {
			Vector3 pos = transform.position;
			pos.x = _syncCell.transform.position.x;
			pos.y = _syncCell.transform.position.y;
			transform.position = pos;

			Color col = _sprite.color;
			col.a     = _puzzleCtrl.DanagerZoneAnimateBlinkAlpha;
			_sprite.color = col;
		}
	}
	
	
	public void Setup(UIPuzzleCell syncCell)
	{
		this._syncCell = syncCell;
	}
	
	
}
