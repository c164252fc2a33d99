/*
 * Builds rows of up to five character cells from a grant map and then plays them in stages. Load
 * creates a row container each time the column index returns to zero and centers the rows
 * vertically. It also marks cells whose grantee earned a luck bonus with that grantee's position
 * among the multiplayer participants. SlideIn spreads each cell across the frame by column,
 * FlipNext reveals cells one at a time in load order, and FadeIn or FadeOut tween all cells, with
 * the shared callback wrapped by the cell count. Load must run before any of these.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;
using SG2;

[ExecuteInEditMode()]
public class GrantCharacterBox : MonoConstructable
{
	public delegate void OnDidFlipCompleteHandler(GrantCharacterBoxCell cell);

	protected const int MAX_COLUMNS = 5;

	public GameObject cellPrefab;
	public float cellHeight;

	protected UIWidget _frameContainer;
	protected List<GrantCharacterBoxCell> _cells;
	protected int _columnCount;
	protected int _flipIndex;
	
	public static void AppendResourceIds(List<string> resourceIds, IUserCharacterGrantDataMap grants) 
	{
		UserDeckData map;
		// Nothing is added when grants or the user's deck is missing; grant keys absent from the
		// deck, or with a null proxy, are skipped.
		if (grants == null || (map = SG2Instance.User.Data.deck) == null)
		{
			return;
		}
		
		foreach (var grant in grants.Keys)
		{
			if (map.ContainsKey(grant))
			{
				var proxy = map[grant]; 
				if (proxy != null)
				{
					resourceIds.Add(CharacterThumb.GetResourceId(proxy.characterId));
				}
			}
		}
	}
	
	public int MaxColumns { get { return MAX_COLUMNS; } }

	public void Load(UIWidget frameContainer, IUserCharacterGrantDataMap grants, UserCurrentQuestParticipationData participation = null)
	{
		Construct();
		_frameContainer = frameContainer;
		UIStretchEx stretch = _frameContainer.GetComponent<UIStretchEx>();
		if (stretch != null)
		{
			stretch.ForceUpdate();
		}
		
		var total = grants.Count;
		_columnCount = Mathf.Min(total, MAX_COLUMNS);
		_cells = new List<GrantCharacterBoxCell>(total);
		int index = 0;
		// Seven grants give 6/5+1 = 2 rows and 5 columns, and index 5 starts row 1 at column 0.
		// With no grants the column count is 0 and the loop does not run.
		int rowCount = Mathf.Max(0, total - 1) / MAX_COLUMNS + 1;
		UnityEngine.Transform row = null;
		foreach (var grant in grants)
		{
			UserCharacterProxy proxy = new UserCharacterProxy(grant.Key, null, null);

			int rowIndex = index / _columnCount;
			int columnIndex = index % _columnCount;

			if ((columnIndex) == 0)
			{
				row = CreateRow(rowIndex, rowCount);
			}
			string userIndex = string.Empty;
			//  マルチプレイ参加者にボーナスが付く場合
			if(grant.Value.luckBonus)
			{
				uint userId = grant.Value.userId;	// ボーナスをもらえる人のID 
				//  マルチプレイクエストの参加者情報から userId が一致する数列を返す
				for (int i = 0; i < participation.multiplayUserIds.Length; i++)
				{
					if (participation.multiplayUserIds[i] == userId.ToString())
					{
						userIndex = (i + 1).ToString();	// i+1 番目の人にボーナスを付与	
						break;
					}
				}
			}
			var cell = PushCell(proxy, row, userIndex);
			_cells.Add(cell);
			index++;
		}

		_flipIndex = 0;
	}

	public void SlideIn(TweenDelegate.TweenCallback complete)
	{
		RepositionBoxCharacters(complete);
	}

	public GrantCharacterBoxCell GetNextFlipCell()
	{
		// Returns null once every cell has been flipped; FlipNext itself expects a cell to remain.
		if (_flipIndex >= _cells.Count)
		{
			return null;
		}
		return _cells[_flipIndex];
	}

	public void FlipNext(OnDidFlipCompleteHandler complete)
	{
		// The index advances before the flip starts, so GetNextFlipCell already points at the
		// following cell during the animation.
		var cell = _cells[_flipIndex++];
		cell.Flip(delegate {
			complete(cell);
		});
	}

	public void FadeOut(float duration, TweenDelegate.TweenCallback complete)
	{
		Fade(0.0f, duration, complete);
	}

	public void FadeIn(float duration, TweenDelegate.TweenCallback complete)
	{
		Fade(1.0f, duration, complete);
	}

	protected void Fade(float alpha, float duration, TweenDelegate.TweenCallback complete)
	{
		int count = _cells.Count;
		
		// With no cells, complete runs at once instead of waiting for fades that never come.
		if (count <= 0)
		{
			complete();
			return;
		}
		
		complete = CallbackUtils.CompleteCountDelegate(complete, count);

		for (var i = count - 1; i >= 0; i--)
		{
			_cells[i].Fade(alpha, duration, complete);
		}
	}
	
	protected void RepositionBoxCharacters(TweenDelegate.TweenCallback complete)
	{
		int count = _cells.Count;
		
		complete = CallbackUtils.CompleteCountDelegate(complete, count);

		int columnIndex;
		for (int i = 0; i < count; i++)
		{
			columnIndex = i % _columnCount;
			// Columns restart in each row: with 7 cells, cells 5 and 6 take columns 0 and 1 of 5,
			// landing in the first two slots of a full row.
			_cells[i].AnimateIn(columnIndex, _columnCount, complete);
		}
	}

	protected UnityEngine.Transform CreateRow(int index, int count)
	{
		GameObject container = new GameObject("Row" + index);
		var containerTransform = container.transform; 
		containerTransform.parent = _transform;
		containerTransform.localScale = Vector3.one;
		containerTransform.localRotation = Quaternion.identity;

		// Rows are centered on zero: two rows with cellHeight 120 sit at 60 and -60, and three sit
		// at 120, 0 and -120.
		float yOffset = (count - 1) * cellHeight / 2 - index * cellHeight;
		containerTransform.localPosition = new Vector3(0, yOffset, 0);
		
		return containerTransform; 
	}
	
	protected GrantCharacterBoxCell PushCell(UserCharacterProxy proxy, UnityEngine.Transform rowContainer, string userIndex)
	{
		GameObject obj = NGUIUtils.Instantiate(cellPrefab, rowContainer);
		GrantCharacterBoxCell cell = obj.GetComponent<GrantCharacterBoxCell>();
		cell.Load(proxy);
		// Each cell uses fixed left and right margins of 10 inside the frame.
		cell.Setup(_frameContainer, 10, 10);
		if (!string.IsNullOrEmpty(userIndex))
		{
			cell.EnableUserIndex(userIndex);
		}
		return cell;
	}
}
