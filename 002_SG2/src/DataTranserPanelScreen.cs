/*
 * Data transfer menu screen with a single list cell: it instantiates the panel prefab, stores its
 * cell and panel, and calls Load on the panel to wire its button and labels before yielding the
 * cell.
 */
using System.Collections.Generic;
using UnityEngine;
using I18n;

public class DataTranserPanelScreen : SimpleListMenuScreen
{
	public GameObject contentsPrefab;

	protected UISimpleGridCell _cell;
	protected DataTranserPanel _row;

	protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.other.datatrans";
		localizedHeader.UpdateTranslation();
	}

	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		var prefabTrans = contentsPrefab.transform;
		var go = NGUIUtils.InstantiateFarAway(contentsPrefab, _grid.transform, prefabTrans);
		_cell = go.GetComponent<UISimpleGridCell>();
		_row = go.GetComponent<DataTranserPanel> ();
		_row.Load ();

		yield return _cell;
	}
}
