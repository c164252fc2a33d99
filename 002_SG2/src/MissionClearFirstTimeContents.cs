/*
 * Shows a first-time clear banner. The panel fades in, then a title and one row per queued bonus
 * (cosmos or tickets) appear at waitTime intervals, and then the tap-to-next prompt is shown.
 * Bonuses have to be queued with GetBonusPoint before the reveal coroutine reaches them. Appear
 * fades in and chains into ShowList; Close fades out, runs its callback and then destroys the
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionClearFirstTimeContents : BaseBanner
{
	// ステータス
	protected bool _isOpen = false;
	/// <summary>
	/// True from Open until the reveal coroutine has placed every row and shown tap-to-next.
	/// SkippingList only acts while this is set.
	/// </summary>
	protected bool _isOpeningList = false;
	
	public GameObject firstTimeTitlePrefab;
	public Transform firstTimeTitleContainer;
	public GameObject firstTimeBonusRowPrefab;
	public Transform firstTimeBonusRowContainer;
	
	public GameObject tapToNext;

	protected List<BonusPoint> _bonusList;
	
	protected List<BonusPoint> BonusList
	{
		get
		{
			if(_bonusList == null)
			{
				_bonusList = new List<BonusPoint>();
			}
			return _bonusList;
		}
	}
	
	public enum BonusType
	{
		cosmos,
		tickets,
	}
	
	public class BonusPoint
	{
		public string spriteName;
		public uint bonusPoint;		
	}
	
	public float waitTime;
	
	// 一時ステータス
	protected Holoville.HOTween.Tweener _tweener;

	// 参照
	protected UIPanel _infoPanel;
	
	// ==============================
	// プロパティ
	// ==============================
	protected UIPanel InfoPanel
	{
		get
		{
			if(_infoPanel == null)
			{
				_infoPanel = transform.GetComponent<UIPanel>();
			}
			return _infoPanel;
		}
	}
	
	//リスト表示中かどうか
	public bool IsOpeningList()	{return _isOpeningList;}
	
	//リスト表示の強制スキップ
	public void SkippingList()
	{
		// Only the shared waitTime field is zeroed. Later WaitForSeconds calls in _ShowList use
		// zero, a wait already in progress keeps its original length, and the value stays zero for
		// this instance.
		if(_isOpeningList)
		{
			if(waitTime != 0)
			{
				waitTime = 0;
			}
		}
	}
	
	// ==============================
	// BaseBannerより受け継いだメソッド
	// ==============================
	public override void Appear()
	{
		Construct();
		Open(ShowList);
	}
	
	// ============================== ネイティブメソッド
	protected override void OnDestroy()
	{
		StopAllCoroutines();
		base.OnDestroy();
	}
	
	// ============================== プロトタイプ
	protected override void Disappear()
	{
		Destroy(gameObject);
	}
	
	protected void Open(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
	{
		// A second Open while already open is ignored, so the fade-in and its completion callback
		// run once until Close is called.
		if(_isOpen)
		{
			return;
		}
		
		//tap to nextを非表示に
		if(tapToNext.activeSelf)
		{
			NGUIUtils.SetActiveDownwards(tapToNext, false);
		}
		
		InfoPanel.alpha = 0.0f;
		_isOpen = true;
		_isOpeningList = true;

		// The running fade is killed first so that two fades never drive the panel alpha at the
		// same time.
		HOTweenUtils.Kill(ref _tweener);		
		_tweener = Fade(InfoPanel, 1.0f, 0.7f, complete);
	}
	
	public void Close(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
	{
		if(!_isOpen)
		{
			return;
		}
		
		_isOpen = false;
		
		HOTweenUtils.Kill(ref _tweener);
		// The caller's callback runs before Disappear destroys this object.
		_tweener = Fade(InfoPanel,0.0f,0.7f,()=>{
			complete.Invoke();
			Disappear();
		});
	}
	
	public void GetBonusPoint(BonusType type,uint point)
	{
		// A zero point value queues nothing. The ticket icon name has the current language
		// appended, so it can differ per locale.
		if(point != 0)
		{
			if(type == BonusType.cosmos)
			{
				//コスモ
				BonusPoint pointData = new BonusPoint();
				pointData.spriteName = "icon_cosmo_L";
				pointData.bonusPoint = point;
				BonusList.Add(pointData);
			}
			else if(type == BonusType.tickets)
			{
				//チケット
				BonusPoint pointData = new BonusPoint();
				pointData.spriteName = "icon_ticket_ML_" + I18nInstance.GetLanguage();
				pointData.bonusPoint = point;
				BonusList.Add(pointData);
			}
		}
	}
	
	// ============================== 内部処理
	protected void ShowList()
	{
		StartCoroutine(_ShowList());
	}
	
	protected IEnumerator _ShowList()
	{
		//タイトル
		SoundManager.Instance.PlaySE("602",1f,1f,0);
		NGUIUtils.Instantiate(firstTimeTitlePrefab, firstTimeTitleContainer, firstTimeTitlePrefab.transform);
		yield return new WaitForSeconds(waitTime);

		//ボーナスポイント
		if(_bonusList != null)
		{
			uint rowCount = 0;
			// BuildRow is lazy, so each row is instantiated only when the loop asks for it, one
			// row per waitTime.
			foreach(GameObject go in BuildRow(firstTimeBonusRowContainer))
			{
				go.name = string.Format("InfoRow{0:00}", rowCount);
				++rowCount;
				yield return new WaitForSeconds(waitTime);
			}
		}
		
		//リスト表示の終了
		_isOpeningList = false;
		
		//tap to nextを表示
		NGUIUtils.SetActiveDownwards(tapToNext, true);
		
		yield return new WaitForSeconds(waitTime);
	}
	
	protected IEnumerable<GameObject> BuildRow(Transform parent)
	{
		uint rowCount = 0;
		foreach(BonusPoint bonus in BonusList)
		{
			var go = CreateRow(parent, bonus);
			
			var vec = go.transform.localPosition;
			// Rows stack downward from the prefab position, 100 units apart. For example, the
			// third row (rowCount 2) sits 200 below the first.
			vec.y -= (rowCount * 100);
			go.transform.localPosition = vec;
			
			++rowCount;
			yield return go;
		}
	}
	
	protected GameObject CreateRow(Transform parent, BonusPoint bonus)
	{
		var instance = NGUIUtils.Instantiate(firstTimeBonusRowPrefab, parent, firstTimeBonusRowPrefab.transform);
		
		// アイコン
		Transform	tf		= instance.transform.Find("Icon");
		var sprite	 		= tf.GetComponent<UISprite>();
		sprite.spriteName 	= bonus.spriteName;
		sprite.MakePixelPerfect();
		
		// 結果
		tf						= instance.transform.Find("Label");
		var label												= tf.GetComponent<LocalizedUILabelHelper>();
		// An existing parameter array is kept and only slot 0 is replaced with the point count
		// before the translation is refreshed.
		if(label.I18nParameters == null)		label.I18nParameters	= new string[1];
		label.I18nParameters[0]	= bonus.bonusPoint.ToString();
		label.UpdateTranslation();
		
		return instance;
	}
}
