/*
 * A screen shown when currency is insufficient for a gacha, with one row built from a prefab that
 * displays the cost and current holdings. The do button leads through a purchase check to the
 * purchase screen. The result returns to ScreenUpdate, which re-reads the device currency. It
 * either leaves via ReturnBack when the cost is now covered, or redraws the row and re-enables the
 * screen. The enabled flag blocks further presses while a purchase is in flight.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SG2;

public class GachaInsufficientScreen : SimpleListMenuScreen
{
		// =========================================
		// メンバ変数
		// =========================================
		/// <summary>
		/// ガチャ引き行のプレハブ
		/// </summary>
		public GameObject				gachaInsufficientRowPrefab;
			
		/// <summary>
		/// セットアップ済みの行のビュー
		/// </summary>
		protected GachaInsufficientRowContents	gachaInsufficientRow;

		/// <summary>
		/// ガチャのデータ
		/// </summary>
		protected IMasterGachaData _gacha;

		/// <summary>
		/// コスト
		/// </summary>
		protected uint _cost;

		/// <summary>
		/// 所持数
		/// </summary>
		protected uint _have;

		/// <summary>
		/// スピン数
		/// </summary>
		protected uint _spinCount;

		/// <summary>
		/// ボーナス数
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
		public void Setup(IMasterGachaData gacha, uint cost, uint have, uint spinCount = 1u, uint freeBonus = 0u)
		{
				// _gacha is stored before base.Instantiate and _Setup because _Setup and the
				// header build read it.
				_gacha = gacha;		

				base.Instantiate();
				
				_Setup(cost, have, spinCount, freeBonus);
				UpdateAction();
		}

		/// <summary>
		/// 行のセットアップ
		/// </summary>
		/// <param name="cost"></param>
		/// <param name="have"></param>
		/// <param name="spinCount"></param>
		/// <param name="freeBonus"></param>
		protected void _Setup(uint cost, uint have, uint spinCount = 1u, uint freeBonus = 0u)
		{
				// Cost, spin count and bonus are kept so RefreshRow can redraw the row with a new
				// holding without the caller.
				_cost		 = cost;
				_have 		 = have;

				_spinCount	 = spinCount;
				_freeBonus	 = freeBonus;
				
				gachaInsufficientRow.Setup (cost, have , spinCount, freeBonus, _gacha.IsStepUpGacha );
		}
		
		/// <summary>
		/// ヘッダー文字列を構築
		/// </summary>
		protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
		{		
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
				var go = NGUIUtils.InstantiateFarAway(gachaInsufficientRowPrefab, t);
				gachaInsufficientRow = go.GetComponent<GachaInsufficientRowContents>();
				var cell = go.GetComponent<UISimpleGridCell>();
				// The cell is yielded even if the prefab lacks a UISimpleGridCell, so the sequence
				// can contain null.
				yield return cell;
		}
		
		/// <summary>
		/// ボタンを設定してください
		/// </summary>
		public void UpdateAction()
		{
				gachaInsufficientRow.doButton.OnPressDelegate = OnDoButtonPressed;
				gachaInsufficientRow.cancelButton.OnPressDelegate = OnCancelButtonPressed;
		}
		
		/// <summary>
		/// 決定ボタン押下時の処理
		/// </summary>
		protected void OnDoButtonPressed(bool isDown, SimpleButton button)
		{
				if(base.enabled && (isDown == false))
				{
						base.enabled = false;
			
						// Both paths end in ScreenUpdate. The purchase screen's callback forwards
						// its success flag here, and the same delegate is also passed to
						// CheckBetaTestOnPurchase as its second argument.
						System.Action<bool> purchaseInterrupt = delegate(bool success){
								ScreenUpdate(success);
						};
			
						//購入処理に移る時の処理
						ScreenController.BetaCheckMethodDelegate betaCheckMethod = delegate ()
						{
								MenuController.Instance.ShowPurchaseScreen(delegate(bool success){
										purchaseInterrupt( success );
								});
						};
			
		
						// The check runs as a coroutine on this screen, and the screen stays
						// disabled until ScreenUpdate decides.
						StartCoroutine(MenuController.Instance.CheckBetaTestOnPurchase(betaCheckMethod , purchaseInterrupt));
				}
		}
		
		protected void ScreenUpdate(bool isUpdate){
				// A false result just re-enables the screen, while true triggers a fresh currency
				// read.
				if(isUpdate == true){
						RefreshRow();	
			
				}else{
						base.enabled = true;
				}
		}
		
		protected void RefreshRow(){
				
				var proxy = new UserProxy();
				uint have = proxy.GetDeviceCurrencyAmount();

				// If the new amount covers the cost, e.g. cost 50 and have 60, the screen returns
				// via ReturnBack and stays disabled. With have 30 it is re-enabled and the row
				// shows 30.
				if( _cost <= have){
						ReturnBack();
				}else{
						
						base.enabled = true;
			
						_Setup(_cost, have, _spinCount, _freeBonus );
				}
		}


		/// <summary>
		/// キャンセルボタン押下時の処理
		/// </summary>
		protected void OnCancelButtonPressed(bool isDown, SimpleButton button)
		{
				if(base.enabled && (isDown == false))
				{
						base.enabled = false;
						ScreenController.Instance.PopScreen();
				}
		}
	
}
