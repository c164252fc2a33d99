/*
 * Shows a rank-up banner. RankUp queues one row for each of stamina, party cost and friend limit
 * whose increase is nonzero. Appear fades the panel in and then starts a coroutine that reveals a
 * title, the queued rows one per waitTime, a stamina-max row and finally the tap-to-next prompt.
 * RankUp has to run before the coroutine reaches the rows. Close fades the panel out, invokes its
 * callback and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SG2;

public class MissionClearRankupContents : BaseBanner
{
	// ステータス
	protected bool _isOpen = false;
	/// <summary>
	/// Set by Open and cleared once the last row and tap-to-next are shown; IsOpeningList reports
	/// it.
	/// </summary>
	protected bool _isOpeningList = false;
	
	// 一時ステータス
	protected Holoville.HOTween.Tweener _tweener;

	public GameObject rankUpTitleRowPrefab;
	public Transform rankUpTitleContainer;
	public GameObject staminaMaxRowPrefab;
	public Transform staminaMaxContainer;
	public GameObject parameterRowPrefab;
	public Transform parameterRowContainer;
	
	public GameObject tapToNext;
	
	/// <summary>
	/// One parameter row: the icon sprite name, the increase shown in Diff, and the new total shown
	/// in Result.
	/// </summary>
	public class ParamUp
	{
		public string spriteName;
		public uint upParam;
		public uint totalParam;
	}

	protected List<ParamUp> _paramList;

	protected List<ParamUp> ParamList
	{
		get
		{
			if(_paramList == null)
			{
				_paramList = new List<ParamUp>();
			}
			return _paramList;
		}
	}

	public float waitTime;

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
		// Zeroing the shared waitTime affects only waits created afterwards. A wait already
		// running keeps its length, and the field stays zero for this instance.
		if(_isOpeningList)
		{
			if(waitTime != 0)
			{
				waitTime = 0;
			}
		}
	}
	
	// ============================== ネイティブメソッド
	protected override void OnDestroy()
	{
		StopAllCoroutines();
		base.OnDestroy();
	}
	
	// ============================== BaseBannerより受け継いだメソッド
	public override void Appear()
	{
		Construct();
		Open(ShowList);
	}
	
	// ============================== プロトタイプ
	protected override void Disappear()
	{
		Destroy(gameObject);
	}
	
	// ============================== 内部処理
	protected void Open(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
	{
		// Repeated Open calls while open are ignored, so ShowList starts only once per opening.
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
		// The caller's callback runs first, then Disappear destroys the banner.
		_tweener = Fade(InfoPanel,0.0f,0.7f,()=>{
			complete.Invoke();
			Disappear();
		});
	}
	
	public void RankUp(uint staminaUp,uint staminaTotal,
		uint partyCostUp,uint partyCostTotal,
		uint friendUp,uint friendTotal
	)
	{
		// Rows are added in a fixed order (stamina, party cost, friend), and any with a zero
		// increase is skipped. Calling RankUp twice appends a second set.
		if(staminaUp != 0)
		{
			//スタミナ	
			ParamUp ParamData = new ParamUp();
			ParamData.spriteName = "icon_staminaMax_ja";
			ParamData.upParam = staminaUp;
			ParamData.totalParam = staminaTotal;
			ParamList.Add(ParamData);
		}
		
		if(partyCostUp != 0)
		{
			//PT編成コスト
			ParamUp ParamData = new ParamUp();
			ParamData.spriteName = "icon_partyCost_ja";
			ParamData.upParam = partyCostUp;
			ParamData.totalParam = partyCostTotal;
			ParamList.Add(ParamData);
		}
		
		if(friendUp != 0)
		{
			//フレンド
			ParamUp ParamData = new ParamUp();
			ParamData.spriteName = "icon_friendMax_ja";
			ParamData.upParam = friendUp;
			ParamData.totalParam = friendTotal;
			ParamList.Add(ParamData);
		}
	}
	
	protected void ShowList()
	{
		StartCoroutine(_ShowList());
	}
	
	protected IEnumerator _ShowList()
	{
		
		//タイトル
		SoundManager.Instance.PlaySE("602",1f,1f,0);
		NGUIUtils.Instantiate(rankUpTitleRowPrefab, rankUpTitleContainer, rankUpTitleRowPrefab.transform);
		yield return new WaitForSeconds(waitTime);

		//アップパラメータ
		if(_paramList != null)
		{
			uint rowCount = 0;
			foreach(GameObject go in BuildRow(parameterRowContainer))
			{
				go.name = string.Format("InfoRow{0:00}", rowCount);
				++rowCount;
				yield return new WaitForSeconds(waitTime);
			}
		}
		
		//スタミナ上昇量
		NGUIUtils.Instantiate(staminaMaxRowPrefab, staminaMaxContainer, staminaMaxRowPrefab.transform);
		yield return new WaitForSeconds(waitTime);
		
		//リスト表示の終了
		_isOpeningList = false;
		
		//tap to nextを表示
		NGUIUtils.SetActiveDownwards(tapToNext, true);
		
		yield return new WaitForSeconds(waitTime);
	}
	
	protected IEnumerable<GameObject> BuildRow(Transform parent)
	{
		uint rowCount = 0;
		foreach(ParamUp param in ParamList)
		{
			var go = CreateRow(parent, param);
			
			var vec = go.transform.localPosition;
			// Rows are spaced 100 units downward from the prefab position; the second row
			// (rowCount 1) sits 100 below the first.
			vec.y -= (rowCount * 100);
			go.transform.localPosition = vec;
			
			++rowCount;
			
			yield return go;
		}
	}
	
	protected GameObject CreateRow(Transform parent, ParamUp param)
	{
		var instance = NGUIUtils.Instantiate(parameterRowPrefab, parent, parameterRowPrefab.transform);
		
		// アイコン
		Transform	tf		= instance.transform.Find("Icon");
		var sprite	 		= tf.GetComponent<UISprite>();
		sprite.spriteName 	= param.spriteName;
		sprite.MakePixelPerfect();
		
		// 上昇数値
		tf						= instance.transform.Find("Diff");
		var diffLabel											= tf.GetComponent<LocalizedUILabelHelper>();
		// Only the first parameter is overwritten; an existing array keeps its other slots.
		if(diffLabel.I18nParameters == null)	diffLabel.I18nParameters	= new string[1];
		diffLabel.I18nParameters[0]	= param.upParam.ToString();
		diffLabel.UpdateTranslation();
		
		// 結果
		tf						= instance.transform.Find("Result");
		var resultLabel											= tf.GetComponent<LocalizedUILabelHelper>();
		// The total is set directly as translated text, while the Diff label goes through its
		// parameter array.
		resultLabel.SetTranslated(param.totalParam.ToString());
		
		return instance;
	}
}
