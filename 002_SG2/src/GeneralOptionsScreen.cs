/*
 * Base for option screens that defers building until Load supplies an analytics context;
 * BuildCells then creates a single row and hands that context to its panel.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class GeneralOptionsScreen : SimpleListMenuScreen
{
	public GameObject rowPrefab;

	protected string _context;

	/// <summary>
	/// Left empty so the grid is built by Load, after _context is set.
	/// </summary>
	public override void Instantiate()
	{
		// 一切何もしない
	}

	protected override void InitializeGrid()
	{
		_grid.side = UISimpleGrid.Side.Center;
		base.InitializeGrid();
	}

	public void Load(string context)
	{
		_context = context;
		base.Instantiate();
	}

	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		var prefabTrans = rowPrefab.transform;
		var go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
		var cell = go.GetComponent<UISimpleGridCell>();
		var panel = go.GetComponent<GeneralOptionsPanel>();

		panel.AnalyticsContext = _context;
		yield return cell;
	}
}
