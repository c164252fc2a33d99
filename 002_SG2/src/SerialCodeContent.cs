/*
 * Serial-code menu screen whose list holds a single row, built from contentsPrefab and showing the
 * banner at BANNER_IMG_PATH.
 */
using UnityEngine;
using System.Collections;

public class SerialCodeContent : SimpleListMenuScreen {
	public const string	BANNER_IMG_PATH = "serial/input/banner.png";

	public GameObject		contentsPrefab;

	protected UISimpleGridCell		_cell;
	protected SerialCodeContentRow	_row;

	
	protected override void BuildLocalizedHeader( I18n.LocalizableBase localizedHeader) {
		localizedHeader.I18nKey = "menu.screen.header.other.serial_code.top";
		localizedHeader.UpdateTranslation();
	}


	#region	- UISimpleGrid - 

	/// <summary>
	/// Yields exactly one cell. The row is loaded before the grid gets it, and _cell and _row keep
	/// references to it.
	/// </summary>
	protected override System.Collections.Generic.IEnumerable< UISimpleGridCell> BuildCells( Transform t) {
		Transform	prefabTrans = contentsPrefab.transform;
		GameObject	go = NGUIUtils.InstantiateFarAway( contentsPrefab, _grid.transform, prefabTrans);
		_cell = go.GetComponent< UISimpleGridCell>();
		_row = go.GetComponent< SerialCodeContentRow>();

		_row.Load( BANNER_IMG_PATH);
		
		yield return _cell;
		
		yield break;
	}

	#endregion - UISimpleGrid -

}
