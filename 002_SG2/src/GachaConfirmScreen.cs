/*
 * A list screen that confirms a gacha spin with a single row, a GachaConfirmRowContents built from
 * a prefab. Setup stores the spin parameters, runs the base instantiation, fills the row and wires
 * its buttons. The do button starts GachaSpin with the stored values and the cancel button pops
 * the screen. The screen's enabled flag is the busy state that both handlers check.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SG2;

public class GachaConfirmScreen : SimpleListMenuScreen
{
		// =========================================
		// メンバ変数
		// =========================================
		/// <summary>
		/// ガチャ引き行のプレハブ
		/// </summary>
		public GameObject				gachaConfirmRowPrefab;

		/// <summary>
		/// セットアップ済みの行のビュー
		/// </summary>
		protected GachaConfirmRowContents gachaConfirmRow;

		/// <summary>
		/// ユーザープロキシ
		/// </summary>
		protected SG2.UserProxy _userProxy;
		
		/// <summary>
		/// ガチャID
		/// </summary>
		protected uint _gachaId;
		
		/// <summary>
		/// ガチャのデータ
		/// </summary>
		protected IMasterGachaData _gacha;
		
		/// <summary>
		/// チケットを使用するかどうか
		/// </summary>
		protected  bool	_isUseTicket;
	
		/// <summary>
		/// 初回無料かどうか
		/// </summary>
		protected bool _isFirstFree;
		
		/// <summary>
		/// スピン数
		/// </summary>
		protected uint _spinCount;
		
		/// <summary>
		/// ボーナスの数
		/// </summary>
		protected uint _freeBonus;
		// =========================================
		// メソッド
		// =========================================

		/// <summary>
		/// ゲームオブジェクトを生成し、ビューをセットアップします
		/// </summary>
		public override void Instantiate()
		{
		}
		
		/// <summary>
		/// 状態のポップ
		/// </summary>
		public override void PopContext()
		{
				base.PopContext();
		}

		/// <summary>
		/// セットアップします
		/// 
		/// </summary>
		/// <param name="gachaId">ガチャID</param>
		/// <param name="proxy">ユーザープロキシ</param>
		public void Setup(SG2.UserProxy proxy, uint gachaId, IMasterGachaData gacha, uint cost, uint have, bool isUseTicket, bool isFirstFree, uint spinCount = 1u, uint freeBonus = 0u)
		{
				_userProxy	= proxy;
				_gachaId	= gachaId;
				_gacha		= gacha;

				_isUseTicket = isUseTicket;
				_isFirstFree = isFirstFree;
						
				_spinCount	 = spinCount;
				_freeBonus	 = freeBonus;

				// With Instantiate overridden empty, building happens only here, after the fields
				// are set. gachaConfirmRow is assigned only in BuildCells and must be set by the
				// next line.
				base.Instantiate();

				gachaConfirmRow.Setup(cost, have ,isUseTicket, isFirstFree, spinCount, freeBonus , gacha.IsStepUpGacha );
				UpdateAction();
		}
		
		/// <summary>
		/// ヘッダー文字列を構築
		/// </summary>
		protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
		{		
				// The header text is the gacha's name, so _gacha must be set before the header is
				// built.
				localizedHeader.SetTranslated(_gacha.name.ToString());
		}

		/// <summary>
		/// グリッドを初期化
		/// </summary>
		protected override void InitializeGrid()
		{
				_grid.side = UISimpleGrid.Side.Center;
				base.InitializeGrid();
		}
		
		/// <summary>
		/// 行のゲームオブジェクトを生成しセットアップする
		/// </summary>
		/// <returns>The build cells.</returns>
		/// <param name="t">Cell root.</param>
		protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
		{
				// The row reference is kept even when the prefab has no UISimpleGridCell, and in
				// that case no cell is yielded.
				var go = NGUIUtils.InstantiateFarAway(gachaConfirmRowPrefab, t);
				gachaConfirmRow = go.GetComponent<GachaConfirmRowContents>();
				var cell = go.GetComponent<UISimpleGridCell>();
				if(cell != null)
				{	
						yield return cell;
				}
		}
		
		/// <summary>
		/// ボタンを設定してください
		/// </summary>
		public void UpdateAction()
		{
				gachaConfirmRow.doButton.OnPressDelegate = OnDoButtonPressed;
				gachaConfirmRow.cancelButton.OnPressDelegate = OnCancelButtonPressed;
		}

		/// <summary>
		/// 決定ボタン押下時の処理
		/// </summary>
		protected void OnDoButtonPressed(bool isDown, SimpleButton button)
		{
				// Release-only and guarded by enabled, so one press starts at most one spin until
				// OnSpinError re-enables the screen.
				if(base.enabled && (isDown == false))
				{
						base.enabled = false;
			
						GachaSpin gachaSpin = _transform.GetComponent <GachaSpin>();
						gachaSpin.OnSpinErrorDelegate = OnSpinError;
				
						gachaSpin.SpinGacha(_userProxy, _gachaId, _gacha, _isUseTicket, _isFirstFree, _spinCount, _freeBonus, true);
				}
		}
		
		/// <summary>
		/// キャンセルボタン押下時の処理
		/// </summary>
		protected void OnCancelButtonPressed(bool isDown, SimpleButton button)
		{
				// Same guard as the do button, so cancel is ignored while a spin is in progress.
				if(base.enabled && (isDown == false))
				{
						base.enabled = false;
						ScreenController.Instance.PopScreen();
				}
		}
		
		/// <summary>
		/// ガチャに失敗した時にも呼ばれます
		/// </summary>
		protected void OnSpinError()
		{
				// Re-enabling lets the user retry or cancel after a failed spin.
				base.enabled = true;
		}

}
