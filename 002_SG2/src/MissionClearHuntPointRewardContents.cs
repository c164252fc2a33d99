/*
 * Presents hunt-point rewards after a quest. GetRewardId stores the point totals and builds the
 * list of the dungeon's reward entries sorted by required points. Appear fades the panel in and
 * starts the first step, and each Next call either finishes a running count-up or moves on to the
 * next reward. For each reward, both counters tween to that reward's threshold, then its row and
 * get banner appear; once the list is empty, the counters run to the final totals and IsQuit
 * becomes true. HOTween animates the display fields through their names, so renaming those fields
 * breaks the tween.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SG2;

public class MissionClearHuntPointRewardContents : BaseBanner
{
	// ステータス
	protected bool _isOpen = false;
	
	public GameObject rewardRowPrefab;
	public Transform rewardContainer;

	public GameObject rewardGetRowPrefab;
	public Transform getContiner;
	
	public GameObject tapToNext;
	public LocalizedUILabelHelper totalValueLabel;			//現在の累積ポイント
	public LocalizedUILabelHelper getValueLabel;
	
	protected GameObject currentReward;
	protected List<MasterHuntPointRewardProxy> _rewardProxies;
	protected GameObject _currentGetBunner;
	
	public float space = 0;	//報酬表示間の間隔
	
	// 一時ステータス
	protected Holoville.HOTween.Tweener _tweener;
	
	// 参照
	protected UIPanel _infoPanel;
	
	protected bool _isQuit;
	protected bool _isWaiting;
	/// <summary>
	/// On the first Next, _isFirst makes it lock input through _isWaiting. Only _ShowReward
	/// releases that lock, one second after a reward appears.
	/// </summary>
	protected bool _isFirst = true;
	protected Holoville.HOTween.Sequence _seq;

	//ハントポイント
	protected uint _beforeHuntPoint;
	protected uint _totalPoints;
	protected uint _getPoints;
	public float displayTotalPoints;	//累積ハントポイント
	public float displayGetPoint;		//そのクエストで獲得したハントポイント
	
	// ==================================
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
	
	// ==================================
	public void GetRewardId(
		uint dungeonId,     		//ダンジョンID
		List<uint> rewardIds,		//報酬IDのリスト
		uint beforeHuntPoint,		//ハント前ポイント
		uint totalPoints			//総報酬
	)
	{
		_beforeHuntPoint = beforeHuntPoint;
		_totalPoints = totalPoints;
		// Unsigned subtraction: a before value of 1,200 and a total of 1,500 give 300 gained. A
		// total below the before value wraps around instead of going negative.
		_getPoints = totalPoints - beforeHuntPoint;
		displayTotalPoints = beforeHuntPoint;
		displayGetPoint = 0;
		SetLabels();
		
		if(rewardIds!=null && rewardIds.Count > 0)
		{
			MasterDungeonProxy dungeonProxy = new MasterDungeonProxy(dungeonId);
			//SG2のマスターデータ
			MasterHuntPointRewardDataMap srcMap = dungeonProxy.huntReward;
			
			_rewardProxies = new List<MasterHuntPointRewardProxy>();
			
			//報酬IDのリストから変換させる。
			foreach(uint rewardId in rewardIds)
			{
				// Entries that come back null from the dungeon's reward map are dropped.
				MasterHuntPointRewardData data = srcMap[rewardId];
				if(data != null)
				{
					MasterHuntPointRewardProxy newData = new MasterHuntPointRewardProxy(rewardId,data);
					_rewardProxies.Add(newData);
				}
			}
			
			//_rewardProxiesをPointが目的な小さい順番で並び替える
			_rewardProxies.Sort((itemA, itemB)=>
			{
				if (itemA.points > itemB.points) return 1;
		    	if (itemA.points < itemB.points) return -1;
				
				//一致してたら番号の大きい順
				if (itemA.RewardId < itemB.RewardId) return 1;
		    	if (itemA.RewardId > itemB.RewardId) return -1;
				
				return 0;
				
			}
			);
		}
	}
	
	// ============================== BaseBannerより受け継いだメソッド
	public override void Appear()
	{
		Construct();
		Open(Show);
	}
	
	// ============================== ネイティブメソッド
	protected override void OnDestroy()
	{
		HOTweenUtils.Kill(ref _seq);
		StopAllCoroutines();
		base.OnDestroy();
	}
	
	// ==================================
	protected override void Disappear()
	{
		Destroy(gameObject);
	}
	
	public void Close(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
	{
		if(!_isOpen)
		{
			return;
		}
		
		_isOpen = false;
		
		HOTweenUtils.Kill(ref _tweener);
		
		_tweener = Fade(InfoPanel,0.0f,0.7f,()=>{
			complete.Invoke();
			Disappear();
		});
	}
	
	protected void Open(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
{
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
		
		HOTweenUtils.Kill(ref _tweener);		
		_tweener = Fade(InfoPanel, 1.0f, 0.7f, complete);
	}
	
	//	リストの表示の開始
	// ==================================
	public void Show()
	{
		if(!IsQuit())
		{
			Next();
		}
	}
	
	// ==================================
	public bool IsQuit()
	{
		return _isQuit;
	}
	
	public void Next()
	{
		if(_isWaiting)
		{
			return;
		}
		
		if(_isFirst)
		{
			_isWaiting = true;
			_isFirst = false;
		}

		//数値ゲージ再生中のクリックだったら
		if(_seq != null)
		{
			_seq.Complete();
			return;
		}
		
		//前の奴が出てたら消す
		if(currentReward != null)
		{
			Destroy(currentReward);
		}
		if(_currentGetBunner != null)
		{
			Destroy(_currentGetBunner);
		}
		
		float total,get;
		Holoville.HOTween.Core.TweenDelegate.TweenCallback completeCall = null;
		//リストに未処理のハントポイント報酬が存在するかどうか
		if( (_rewardProxies != null) && (_rewardProxies.Count > 0) )
		{
			//次の報酬をピックアップしてポップアップ
			MasterHuntPointRewardProxy proxy = _rewardProxies[0];
			_rewardProxies.RemoveAt(0);
			
			//累積ハントポイント
			total = proxy.points;
			
			//現在獲得中のハントポイント
			get = (float)proxy.points - (float)_beforeHuntPoint;
			
			//数値ゲージを動かし終わった時の処理
			completeCall = ()=>{
				StartCoroutine(_ShowReward(proxy));
			};
			
			//数値ゲージに変更が無いときはすぐにアイテムを出す
			if(displayTotalPoints == total)
			{
				completeCall();
				return;
			}
		}
		else//数値ゲージがすべて完了したら
		{
			// With no rewards left, the counters run to the final totals, and completion marks the
			// banner as quit.
			total = _totalPoints;
			get = _getPoints;
			completeCall = ()=>{
				_isQuit = true;
			};
		}
		
		//数値ゲージ
		AnimateLabels(total,get,completeCall);
	}
	
	//数値ゲージ用のアニメーション作成
	protected void AnimateLabels(float totalTarget,float getTarget,Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
	{
		AudioSound se = ProgressBGM("417");
		se.Play();

		Holoville.HOTween.SequenceParms hoSeqParam = new Holoville.HOTween.SequenceParms();
		// Completion runs the caller's callback, stops the sound, redraws the labels and clears
		// _seq. Clearing _seq lets the next Next advance instead of completing again.
		hoSeqParam.OnComplete(()=>{
			if(complete != null)
			{
				complete();
			}
			se.Stop();
			SetLabels();
			_seq = null;
		});
		hoSeqParam.OnUpdate(()=>{
			SetLabels();	
		});
			
		Holoville.HOTween.Sequence seq = new Holoville.HOTween.Sequence(hoSeqParam);
		
		Holoville.HOTween.TweenParms tweenParam = new Holoville.HOTween.TweenParms();
		tweenParam.Prop("displayTotalPoints",totalTarget);
		tweenParam.Ease(Holoville.HOTween.EaseType.Linear);
		// Both counters tween linearly over the same 0.5 seconds from their current values, so
		// every step lasts half a second whatever the point gap.
		seq.Insert(  0f,Holoville.HOTween.HOTween.To(this,0.5f,tweenParam));
		
		tweenParam = new Holoville.HOTween.TweenParms();
		tweenParam.Prop("displayGetPoint",getTarget);
		tweenParam.Ease(Holoville.HOTween.EaseType.Linear);
		seq.Insert(  0f,Holoville.HOTween.HOTween.To(this,0.5f,tweenParam));
		
		HOTweenUtils.Kill(ref _seq);
		_seq = seq;
		_seq.Play();
	}
	
	protected void SetLabels()
	{
		// Values are rounded up and shown with group separators and a trailing p. For example,
		// 1234.2 shows as 1,235p with a comma-grouping culture.
		totalValueLabel.SetTranslated(Mathf.Ceil(displayTotalPoints).ToString("#,0p"));
		getValueLabel.SetTranslated(Mathf.Ceil(displayGetPoint).ToString("#,0p"));
	}
	
	//BGM読み込み
	protected AudioSound ProgressBGM(string resourceName)
	{
		var soundManager 	= SoundManager.Instance;
		var id 				= SoundManager.GetResourceId(resourceName);
		var clip 			= soundManager.LoadResource(id);
		var soundInfo 		= new AudioSound(id, clip, true, volume:1);
		
		return soundInfo;
	}
	
	// ==================================
	protected IEnumerator _ShowReward(MasterHuntPointRewardProxy proxy)
	{
			//獲得報酬バナーを表示
			_currentGetBunner = NGUIUtils.Instantiate(rewardGetRowPrefab, getContiner, rewardGetRowPrefab.transform);
			
			var go 	= NGUIUtils.Instantiate(rewardRowPrefab, rewardContainer,rewardRowPrefab.transform);
			var row 	= go.GetComponent<HuntPointRewardRow>();
			row.Setup(proxy);
			
			//報酬コンポーネントを保存
			currentReward = go;
			
			//tap to nextを表示
			NGUIUtils.SetActiveDownwards(tapToNext, true);
			
			SoundManager.Instance.PlaySE("416",0.7f,1f,0);//報酬取得
			SoundManager.Instance.PlaySE("1b",0.85f,1f,0);//押した音
			SoundManager.Instance.PlaySE("501",0.85f,1.3f,0);//宝箱開封_v01
			
			// Input stays locked for one second after the reward appears; only then does a tap
			// reach Next again.
			yield return new WaitForSeconds(1f);
			
			_isWaiting = false;
	}
}
