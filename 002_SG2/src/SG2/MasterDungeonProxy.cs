/*
 * Wraps one dungeon's master record, looked up by dungeon ID in the global master data, and
 * derives runtime answers from it: which event is live now, how long it stays open, the merged
 * event date range, the hunt publish phase, and a summary of quest entry restrictions.
 * Restrictions are folded once in the constructor, while the event date range is computed on first
 * access and then kept. CurrentEventId is the central computation: it picks the live event by
 * client remote time, then filters it through weekly and date-based schedules judged against the
 * static DungeonJudgeDate. Those schedule checks share mutable instance state, remainOpenTime and
 * the two checked-schedule lists, which CurrentEventId renews before checking and
 * CheckConnectSchedule extends while chaining consecutive windows.
 */
namespace SG2 {
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// Hunt members from IMasterHuntDungeonData fall back to 0 or null when the record has no hunt
    /// data, so one class serves normal and hunt dungeons.
    /// </summary>
    public class MasterDungeonProxy : IMasterDungeonData, IMasterHuntDungeonData
    {
        /// <summary>
        /// Summary flags, each true once any quest in the dungeon restricts that aspect; nothing in
        /// this class sets a flag back to false.
        /// </summary>
        public class RestrictionData
        {

            public RestrictionData() 
            {
                restrictUserRank = false;
                restrictCharacterRarity = false;
                restrictWeaponType = false;
                restrictHelper = false;
            }

            public bool restrictUserRank { get; set; }
            public bool restrictCharacterRarity { get; set; }
            public bool restrictWeaponType { get; set; }
            public bool restrictHelper { get; set; }

            /// <summary>
            /// 制限データをまとめる
            /// </summary>
            /// <param name="rest">データ</param>
            public void RestrictionDataBundler(MasterQuestRestrictionData rest) 
            {
                //キャラクターレアリティは0じゃなければ制限している
                if (!restrictCharacterRarity)
                {
                    // RestrictionDataBundler ORs one quest's restriction into the flags, and each
                    // test is skipped once its flag is set, so quest order does not matter. Either
                    // rarity bound being nonzero counts. Example: quest A with rarity bounds 0/0
                    // and quest B with minCharacterRarity 3 leave restrictCharacterRarity true
                    // whichever is bundled first.
                    if (rest.minCharacterRarity != 0 || rest.maxCharacterRarity != 0)
                    {
                        restrictCharacterRarity = true;
                    }
                }
                //武器属性は3つでも制限しているうちに入る
                if (!restrictWeaponType)
                {
                    // One disallowed weapon category is enough; allowing gun, bit and sword but
                    // not shield still sets the flag.
                    if (!rest.allowGunCharacter || !rest.allowBitCharacter || !rest.allowSwordCharacter || !rest.allowShieldCharacter)
                    {
                        restrictWeaponType = true;
                    }
                }
                //ユーザーランクは0じゃなければ制限
                if (!restrictUserRank)
                {
                    if (rest.minUserRank != 0 || rest.maxUserRank != 0)
                    {
                        restrictUserRank = true;
                    }
                }
                //ヘルパー許可フラグがFalseなら制限
                if (!restrictHelper && !rest.allowHelper)
                {
                    restrictHelper = true;
                }
            }
        }

        /// <summary>
        /// Stays null when quests is null or no quest has a restriction, so readers of Restriction
        /// must handle null.
        /// </summary>
        protected MasterDungeonProxy.RestrictionData _restriction = null;


        /// <summary>パブリッシュ状態</summary>
        public enum PublishStatus
        {
            OutSide = 0,       //パブリッシュ状態範囲外
            Before = 1,        //パブリッシュ開始前
            Publishing = 2,    //パブリッシュ中
            After = 3,         //パブリッシュ終了後
        }

        /// <summary>ダンジョンタイプ (type の値)</summary>
        public enum DungeonType
        {
            Normal = 0,         //通常
            SpecialMission = 1, //スペシャル
            Hunt = 3,           //ハント
        }

        /// <summary>
        /// Set once the date range below has been computed; after that the range is not recomputed
        /// for this instance, even as time moves on.
        /// </summary>
        protected bool _initialzedDungeonEventTime = false;
        protected uint _dungeonStartDate = default(uint);
        protected uint _dungeonEndDate = default(uint);

        /// <summary>
        /// Assigned by CheckWeeklySchedule and CheckSchedule with the time left in the matched
        /// window, then increased by CheckConnectSchedule for each following window that joins on;
        /// it keeps its previous value when no schedule matches.
        /// </summary>
        protected int remainOpenTime = 0;

        /// <summary>
        /// インスタンス時のタイミングでデータを作る。
        /// </summary>
        /// <param name="dungeonId"></param>
        public MasterDungeonProxy(uint dungeonId)
        {
            // The fields are assigned before InitializeRestrictionData runs because that method
            // reads quests through _data; _hunt may be null, which the hunt properties below
            // handle.
            _client = SG2Instance.Client;
            _dungeonId = dungeonId;
	    MasterData d = SG2Instance.Master.Data;
	    _commonDefinitions = d.commonDefinitions;
	    _data = d.dungeons[dungeonId];
	    _hunt = _data.hunt;
            _restriction = this.InitializeRestrictionData();
        }

        #region propertys


        /// <summary>ダンジョン番号（0～） </summary>
        public uint number { get { return _data.number; } }    
        
        /// <summary>ダンジョン名 </summary>
        public TranslatedString name { get { return _data.name; } }
        
        /// <summary>ダンジョンタイプ </summary>
        public uint type { get { return _data.type; } }
        
        /// <summary>バナー画像ID </summary>
        public uint iconId { get { return _data.iconId; } }

        public bool ignoreClearOrder { get { return _data.ignoreClearOrder; } }

        /// <summary>
        /// 「完全クリア」のアチーブメント達成状況
        /// </summary>
        public MasterDungeonCompleteAchievementData completeAchievement
        {
            get
            {
                return _data.completeAchievement;
            }
        }
        /// <summary>クエスト情報 </summary>
        public MasterQuestDataMap quests { get { return _data.quests; } }
        
        /// <summary>期間イベント情報 </summary>
        public MasterDungeonEventDataMap events { get { return _data.events; } }

        /// <summary>
        /// 制限情報
        /// </summary>
        public MasterDungeonProxy.RestrictionData Restriction
        {
            get
            {
                return _restriction;
            }
        }

        /// <summary>
        /// パブリッシュ日時
        /// </summary>
        public uint publishAt
        {
            get
            {
                return _data.publishAt;
            }
        }
        #endregion


        #region プロパティビルド 現在のイベントなどの算出

        /// <summary>
        /// Bounds of the hunt publish window, 0 without a hunt record; GetPublishStatus checks them
        /// on either side of the event range.
        /// </summary>
        public uint publishStart
        {
	    get { if (_hunt == null) {return 0;} return _hunt.publishStart; }
        }

        public uint publishEnd
        {
	    get { if (_hunt == null) {return 0;} return _hunt.publishEnd; }
        }

        public MasterHuntPointRewardDataMap huntReward
        {
	    get { if (_hunt == null) {return null;} return _hunt.huntReward; }
        }
        public MasterHuntTrophyExchangeDataMap trophyExchange
        {
	    get { if (_hunt == null) {return null;} return _hunt.trophyExchange; }
        }
        public MasterHuntDungeonData hunt
        {
	    get { return _hunt; }
        }

        /// <summary>
        /// Reading this runs the full event and schedule evaluation in CurrentEventId whenever the
        /// remote time has changed since the last read.
        /// </summary>
        public Boolean IsActive
        {
            get
            {
                return (CurrentEventId != uint.MaxValue);
            }
        }
        public Boolean IsPublish
        {
            get
            {
                // Inclusive comparison, so the dungeon counts as published from publishAt itself
                // onward.
                return _data.publishAt <= GetNowDate();
            }
        }

	/// <summary>
	/// Computed on the first read of this or DungeonEndDate; both come from the same call and share
	/// the flag.
	/// </summary>
	public uint DungeonStartDate
	{
	  	get 
	  	{
		    if(_initialzedDungeonEventTime == false) {
		      InitializeDungeonEventTimeRange();
		    }
		    return _dungeonStartDate;
		}
	}
	public uint DungeonEndDate
	{
	  	get 
	  	{
		    if(_initialzedDungeonEventTime == false) {
		      InitializeDungeonEventTimeRange();
		    }
		    return _dungeonEndDate;
		}
	}
	
	public int RemainOpenTime
	{
	    get { return remainOpenTime; }
	}

        public static JstDateTime DungeonJudgeDate { 
            get
            {
                //あちこちで使用されているので、読み取り時にクローンを返すようにしつつも
                //直書きOKな仕様に
                return new JstDateTime(dungeonJudgeDate.Date); 
            } 
            set
            { 
                dungeonJudgeDate = value; 
            } 
        }

        /// <summary>
        /// Shared by every proxy; the schedule checks read it through DungeonJudgeDate, so it must
        /// be assigned before CurrentEventId evaluates an event that has schedules.
        /// </summary>
        protected static JstDateTime dungeonJudgeDate; // ダンジョン開始判定のために内部状態として持つ

        /// <summary>
        /// Holds the converted remote time of the last evaluation; CurrentEventId skips work while
        /// the time is unchanged, and DueInSeconds measures from it.
        /// </summary>
        public UInt32 _lastCurrentEventIdAt; // CurrentEventIdを変える場合は無効化すること。
        protected UInt32 validEventId; // このダンジョン検査で決まったEventID
	public uint ValidEventId {
	    get { return validEventId; }
	    set { validEventId = value; }
	}
	/// <summary>
	/// CurrentEventId replaces this with a fresh list on each evaluation; CheckWeeklySchedule and
	/// CheckConnectSchedule add weekdays to it, which keeps the chain from revisiting a weekday.
	/// </summary>
	protected List<DayOfWeek> checkedWeeklySchedule; // すでにチェック済みの曜日を記録する
	public List<DayOfWeek> CheckedWeeklySchedule {
	    get { return checkedWeeklySchedule; } 
	    set { checkedWeeklySchedule = value; } 
	}
	/// <summary>
	/// Likewise renewed per evaluation; entries are compared with IsSameData so a period entry
	/// joins the chain at most once.
	/// </summary>
	protected List<DungeonScheduleData> checkedSchedule; // 期間指定のチェック済みデータを記録する
	public List<DungeonScheduleData> CheckedSchedule {
	    get { return checkedSchedule; } 
	    set { checkedSchedule = value; } 
	}

        /// <summary>
        /// uint.MaxValue means no live event; CurrentEvent and IsActive test for that value.
        /// </summary>
        public uint _lastCurrentEventId = uint.MaxValue;
        public uint CurrentEventId 
        {
	  get 
        {
	    // The cache key is the converted remote time, so reads that see the same value reuse the
	    // previous result.
	    uint currentEventIdAt = TimeUtils.LongToUint( _client.CurrentRemoteTime ); // この戻り値を変えない限りCurrentEventIdを再計算しないようにもしてある。
            if( currentEventIdAt != _lastCurrentEventIdAt ) {
	      _lastCurrentEventId = uint.MaxValue;
	      var events = _data.events;
	      // Returns before storing the timestamp or setting ValidEventId, so with no events every
	      // read scans again.
	      if( events == null ) {
	          return _lastCurrentEventId;
	      }

              uint lastStartDate = default(uint);
              MasterDungeonEventData lastEventData = null;
              
	      // Among events whose range contains now, both ends inclusive, the latest start wins; on
	      // equal starts the first one enumerated stays because the comparison is strict. Example:
	      // events 5 (100–500) and 7 (300–400) at time 350 give 7.
	      foreach( var it in events.Keys ) {
	          var evt = events[it];
	          if( evt.startDate <= currentEventIdAt && evt.endDate >= currentEventIdAt ) {
                      if(lastEventData == null || lastEventData.startDate < evt.startDate) {
                      _lastCurrentEventId = it; // 開始時刻が最も遅いイベントを採用する
                      lastEventData = evt;
                      }
	          }
	      }

              // The winner is then checked by IsEventDay with the zone minutes offset from common
              // definitions; failing drops the event outright rather than falling back to an
              // earlier-starting one.
              if(_lastCurrentEventId != uint.MaxValue && lastEventData != null && !lastEventData.IsEventDay(currentEventIdAt, _commonDefinitions.zoneMinutesOffset)) {
                  // IsEventDayエラーならイベント開催無し。
                  _lastCurrentEventId = uint.MaxValue;
                  lastEventData = null;
              }
              
              // Only events with at least one weekly or period entry are filtered here; with none,
              // the date-range winner stands.
              if(IsExistSchedule(lastEventData)) {
              bool checkResult = false;
                
                MasterDungeonWeeklyScheduleData validWeeklyData = GetValidWeeklySchedule(lastEventData);
                MasterDungeonScheduleData validData = GetValidSchedule(lastEventData);

                // Fresh lists give each evaluation a clean record for the chain walk; the Check
                // methods add to them without null checks, so they must exist before those calls.
                CheckedWeeklySchedule = new List<DayOfWeek>();
                CheckedSchedule = new List<DungeonScheduleData>();

                // The two lookups tell whether an entry of each kind covers the judge date today,
                // not merely whether entries exist; when only one kind matches, only that kind is
                // checked.
                if(validWeeklyData != null && validData == null) {
                  // 曜日指定しか無かった場合
                  if(!CheckWeeklySchedule(lastEventData)) {
                    checkResult = true; // 曜日指定開催時間外ならイベント開催無し
                  }
                }
                else if(validWeeklyData == null && validData != null) {
                  // 期間指定しか無かった場合
                  if(!CheckSchedule(lastEventData)) {
                    checkResult = true; // 期間指定開催時間外ならイベント開催無し
                  }
                }
                else if(validWeeklyData != null && validData != null) {
                  string validWeeklyDataEndTime = validWeeklyData.timeTo;
                  string validDataEndTime = validData.timeTo;
                  // When both kinds match, ScheduleManager.IsFutureTime on their end strings picks
                  // which single check runs; the other kind can still join later through
                  // CheckConnectSchedule.
                  if(ScheduleManager.IsFutureTime(validWeeklyDataEndTime, validDataEndTime)) {
                    // 曜日指定の方がすでにイベント終了
                    if(!CheckWeeklySchedule(lastEventData)) {
                      checkResult = true;
                    }
                  }
                  else {
                    // 期間指定の方がすでにイベント終了
                    if(!CheckSchedule(lastEventData)) {
                      checkResult = true;
                    }
                  }
                }
                else {
                  // Schedules exist but none covers the judge date, so the event is treated as
                  // closed.
                  checkResult = true;
                }

                if(checkResult) {
                  _lastCurrentEventId = uint.MaxValue;
		  lastEventData = null;
                }
              }
	      
	      // Stored only after the whole evaluation, so a closed result is cached as well until the
	      // time changes.
	      _lastCurrentEventIdAt = currentEventIdAt;
	  }

          // ValidEventId mirrors the returned ID, including cached results.
          ValidEventId = _lastCurrentEventId;
	  return _lastCurrentEventId;
        }
    }


    /// <summary>
    /// Finds today's weekly entry again, records its weekday, sets remainOpenTime to the time from
    /// the judge date until its timeTo, then chains any following windows. Returns false with
    /// remainOpenTime untouched when no entry covers today.
    /// </summary>
    protected bool CheckWeeklySchedule(MasterDungeonEventData eventData) {
      bool isOpenSchedule = false;
      if(eventData.weeklyScheduleData != null) {
	// データが入っているので見ていく
	MasterDungeonWeeklyScheduleData validData = GetValidWeeklySchedule(eventData); // 曜日、date,日時が一致しているものを取る。今日が開催されなさそうかもしれないデータを取った場合はnull
	JstDateTime nowTime = DungeonJudgeDate;
	
	if(validData != null) {
	  CheckedWeeklySchedule.Add(validData.GetDayOfWeekKind());
	  remainOpenTime = ScheduleManager.GetDungeonEventScheduleRemainOpenTime(nowTime, validData.timeTo);
	  isOpenSchedule = true;
	  
	  // The judge date serves as the previous end, so the chain starts from today's weekday.
	  CheckConnectSchedule(eventData, nowTime, validData.timeTo);
	}
      }

      return isOpenSchedule;
    }

    /// <summary>
    /// Same flow for date-based entries, except that the chain starts from the matched entry's own
    /// end, built from its publishAt date and timeTo, rather than from the judge date.
    /// </summary>
    protected bool CheckSchedule(MasterDungeonEventData eventData) {
      bool isOpenSchedule = false;
      if(eventData.scheduleData != null) {
	// データが入っているので見ていく
	MasterDungeonScheduleData validData = GetValidSchedule(eventData); // 曜日、date,日時が一致しているものを取る。今日が開催されなさそうかもしれないデータを取った場合はnull
	
	if(validData != null) {
	  CheckedSchedule.Add(new DungeonScheduleData(validData.publishAt, validData.timeFrom, validData.timeTo));
	  isOpenSchedule = true;

	  remainOpenTime = ScheduleManager.GetDungeonEventScheduleRemainOpenTime(DungeonJudgeDate, validData.timeTo);

	  JstDateTime scheduleDate = ScheduleManager.ConvertSchedulePublishAtToDate(validData.publishAt);
	  JstDateTime validScheduleEndDate = ScheduleManager.GetScheduleValidTime(scheduleDate, validData.timeTo);
	  
	  CheckConnectSchedule(eventData, validScheduleEndDate, validData.timeTo);
	}
      }

      return isOpenSchedule;
    }

    /// <summary>
    /// 今日に対応できる曜日指定スケジュールデータを取得する
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    protected MasterDungeonWeeklyScheduleData GetValidWeeklySchedule(MasterDungeonEventData eventData) {
      // Returns the first weekly entry whose window, built from the judge date with timeFrom and
      // timeTo through GetScheduleValidTime and with the end adjusted by AdjustScheduleEndTime,
      // contains the judge time (start inclusive, end exclusive) and whose weekday equals today's.
      // Null for a null array or no match.
      MasterDungeonWeeklyScheduleData[] weeklyScheduleDataArray = eventData.weeklyScheduleData;
      MasterDungeonWeeklyScheduleData data = null;

      if(weeklyScheduleDataArray != null) {
	JstDateTime nowTime = DungeonJudgeDate;
	for(int i=0;i<weeklyScheduleDataArray.Length;i++) {
	  JstDateTime scheduleStartDate = ScheduleManager.GetScheduleValidTime(nowTime, weeklyScheduleDataArray[i].timeFrom);
	  JstDateTime scheduleEndDate = ScheduleManager.GetScheduleValidTime(nowTime, weeklyScheduleDataArray[i].timeTo);

	  scheduleEndDate = ScheduleManager.AdjustScheduleEndTime(scheduleEndDate, weeklyScheduleDataArray[i].timeTo);
	  
	  if(scheduleStartDate.Date <= nowTime.Date && nowTime.Date < scheduleEndDate.Date) {
	    if(weeklyScheduleDataArray[i].GetDayOfWeekKind() == nowTime.Date.DayOfWeek) {
	      data = weeklyScheduleDataArray[i];
	      break;
	    }
	  }
	}
      }

      return data;
    }

    /// <summary>
    /// 今日に対応可能な期間指定スケジュールデータを取得する
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    protected MasterDungeonScheduleData GetValidSchedule(MasterDungeonEventData eventData) {
      // Like GetValidWeeklySchedule, but each window is anchored on the entry's own publishAt date
      // and weekdays are not compared; the first entry whose half-open window contains the judge
      // time wins.
      MasterDungeonScheduleData[] scheduleDataArray = eventData.scheduleData;
      MasterDungeonScheduleData data = null;

      if(scheduleDataArray != null) {
	for(int i=0;i<scheduleDataArray.Length;i++) {
	  JstDateTime nowTime = DungeonJudgeDate;
	  JstDateTime scheduleDate = ScheduleManager.ConvertSchedulePublishAtToDate(scheduleDataArray[i].publishAt);
	  JstDateTime scheduleStartDate = ScheduleManager.GetScheduleValidTime(scheduleDate, scheduleDataArray[i].timeFrom);
	  JstDateTime scheduleEndDate = ScheduleManager.GetScheduleValidTime(scheduleDate, scheduleDataArray[i].timeTo);
	  
	  scheduleEndDate = ScheduleManager.AdjustScheduleEndTime(scheduleEndDate, scheduleDataArray[i].timeTo);
	  
	  if(scheduleStartDate.Date <= nowTime.Date && nowTime.Date < scheduleEndDate.Date) {
	    data = scheduleDataArray[i];
	    break;
	  }
	}
      }
      
      return data;
    }
    
    /// <summary>
    /// ダンジョンのスケジュールが存在するか
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    public bool IsExistSchedule(MasterDungeonEventData eventData) {
      // Empty arrays count as absent, and a null event gives false, which is how CurrentEventId
      // skips schedule filtering when no event was found.
      bool isExistSchedule = false;
      if(eventData != null) {
	if(eventData.weeklyScheduleData != null && eventData.weeklyScheduleData.Length > 0) {
	  isExistSchedule = true;
	}
	if(eventData.scheduleData != null && eventData.scheduleData.Length > 0) {
	  isExistSchedule = true;
	}
      }
      
      return isExistSchedule;
    }
    
    /// <summary>
    /// 連続指定をチェックしていく
    /// </summary>
    /// <param name="eventData"></param>
    /// <param name="previousEndDate"></param>
    /// <param name="previousTimeTo"></param>
    public void CheckConnectSchedule(MasterDungeonEventData eventData, JstDateTime previousEndDate, string previousTimeTo) {
      // Looks for a window that continues on from the previous end and, if one is found, adds its
      // open time to remainOpenTime and recurses from its end. Each recursion adds at least one
      // unvisited weekday or period entry to the checked lists and skips visited ones, so the
      // chain stops after at most seven weekdays plus the distinct period entries.
      MasterDungeonWeeklyScheduleData[] weeklyScheduleDataArray = eventData.weeklyScheduleData;
      MasterDungeonScheduleData[] scheduleDataArray = eventData.scheduleData;
      
      int validRemainOpenTime = 0;
      // This starting value is never passed on: isContinuity is only set on a path that assigns a
      // real end date first.
      JstDateTime validScheduleEndDate = new JstDateTime(DateTime.MaxValue);
      string validScheduleTimeTo = string.Empty;
      MasterDungeonWeeklyScheduleData validWeeklyData = null;
      bool isContinuity = false;
      
      JstDateTime judgeDate = new JstDateTime(previousEndDate.Date);
      
      if(weeklyScheduleDataArray != null) {
	// 曜日指定の方をチェック
	for(int i=0;i<weeklyScheduleDataArray.Length;i++) {
	  if(CheckedWeeklySchedule.Contains(weeklyScheduleDataArray[i].GetDayOfWeekKind())) {
	    continue;
	  }
	  // Only the first unvisited weekly entry that ScheduleManager judges contiguous with the
	  // previous end is taken.
	  if(ScheduleManager.IsContinuityWeeklySchedule(judgeDate.Date.DayOfWeek, weeklyScheduleDataArray[i].GetDayOfWeekKind(), previousTimeTo, weeklyScheduleDataArray[i].timeFrom, weeklyScheduleDataArray[i].timeTo)) {
	    CheckedWeeklySchedule.Add(weeklyScheduleDataArray[i].GetDayOfWeekKind());
	    validRemainOpenTime = ScheduleManager.GetNextDungeonWeeklyScheduleRemainOpenTime(judgeDate, previousTimeTo, weeklyScheduleDataArray[i]);

	    // A separate copy is moved forward one day when the matched weekday is the next one, so
	    // the end lands on that day while judgeDate stays unchanged for the period loop below.
	    JstDateTime weeklyDate = new JstDateTime(judgeDate.Date);
	    if(ScheduleManager.IsNextDayOfWeek(weeklyDate.Date.DayOfWeek, weeklyScheduleDataArray[i].GetDayOfWeekKind())) {
	      // 日を繰り下げる
	      weeklyDate.Date = weeklyDate.Date.AddDays(1);
	    }

	    validScheduleEndDate = ScheduleManager.GetScheduleValidTime(weeklyDate, weeklyScheduleDataArray[i].timeTo);
	    
	    validScheduleTimeTo = weeklyScheduleDataArray[i].timeTo;
	    validWeeklyData = weeklyScheduleDataArray[i];
	    isContinuity = true;
	    
	    break; // 見つけたら終わり
	  }
	}
      }
      
      if(scheduleDataArray != null) {
	// 期間指定の方をチェック
	for(int i=0;i<scheduleDataArray.Length;i++) {
	  bool isDuplicate = false;
	  for(int j=0;j<CheckedSchedule.Count;j++) {
	    if(CheckedSchedule[j].IsSameData(scheduleDataArray[i].publishAt, scheduleDataArray[i].timeFrom, scheduleDataArray[i].timeTo)) {
	      isDuplicate = true;
	      break;
	    }
	  }
	  if(isDuplicate) {
	    continue;
	  }
	  
	  JstDateTime scheduleDate = ScheduleManager.ConvertSchedulePublishAtToDate(scheduleDataArray[i].publishAt);
	  
	  if(ScheduleManager.IsContinuitySchedule(judgeDate, scheduleDate, previousTimeTo, scheduleDataArray[i].timeFrom, scheduleDataArray[i].timeTo)) {
	    CheckedSchedule.Add(new DungeonScheduleData(scheduleDataArray[i].publishAt, scheduleDataArray[i].timeFrom, scheduleDataArray[i].timeTo));

	    // When a weekly and a period entry both continue the chain, the period entry's time and
	    // end replace the weekly ones only if IsFutureTime(period timeTo, weekly timeTo) holds;
	    // both entries are marked visited either way.
	    if(validWeeklyData == null || ScheduleManager.IsFutureTime(scheduleDataArray[i].timeTo, validWeeklyData.timeTo)) {
	      validRemainOpenTime = ScheduleManager.GetNextDungeonScheduleRemainOpenTime(judgeDate, previousTimeTo, scheduleDataArray[i]);

	      validScheduleEndDate = ScheduleManager.GetScheduleValidTime(scheduleDate, scheduleDataArray[i].timeTo);
	      
	      validScheduleTimeTo = scheduleDataArray[i].timeTo;
	    }

	    isContinuity = true;
	    break; // 見つけたら終わり
	  }
	}
      }

      if(isContinuity) {
	// Adds rather than assigns, so joined windows accumulate. Example: 3600 left in today's window
	// plus a following window worth 7200 gives 10800.
	remainOpenTime += validRemainOpenTime;
	CheckConnectSchedule(eventData, validScheduleEndDate, validScheduleTimeTo);
      }
    }

        /// <summary>現在のイベント </summary>
        public MasterDungeonEventData CurrentEvent
        {
            // Reads CurrentEventId once so the ID cannot change between the test and the lookup.
            get {
                uint eventId = CurrentEventId;
                return (eventId != uint.MaxValue) ? _data.events[eventId] : null;
            }
        }

        /// <summary>現在行われているイベントの終了までの時間 </summary>
        public uint DueInSeconds
        {
            // Reading CurrentEvent first refreshes _lastCurrentEventIdAt before the subtraction.
            // Example: endDate 1000, last evaluation at 940, gives 60; an end at or before that
            // time gives 0.
            get
            {
		MasterDungeonEventData data = CurrentEvent;
                if(data == null) { return 0; }
                if( data.endDate <= _lastCurrentEventIdAt ) {
                    return 0;
                }
                return data.endDate - _lastCurrentEventIdAt;
            }
        }

        #endregion


        // 変更不可保持
        protected uint _dungeonId;

        /// <summary> ダンジョンID </summary>
        public uint DungeonId { get { return _dungeonId; } }




        // 内部保持
        protected Client _client;
        protected IMasterDungeonData _data;
	protected MasterHuntDungeonData _hunt;
	protected MasterCommonDefinitionsData _commonDefinitions;

        /// <summary>
        /// Folds every quest's restriction into one RestrictionData, created at the first quest
        /// that has one.
        /// </summary>
        protected MasterDungeonProxy.RestrictionData InitializeRestrictionData() 
        {
            MasterDungeonProxy.RestrictionData restriction = null;

            if(this.quests != null)
            {

                //リストからirを取り出して…
                foreach (IMasterQuestData ir in this.quests.Values)
                {
                    if (ir.restriction == null)
                    {
                        continue;
                    }

                    else
                    {
                        if (restriction == null)
                        {
                            restriction = new MasterDungeonProxy.RestrictionData();
                        }
                        //制限まとめ関数へ
                        restriction.RestrictionDataBundler(ir.restriction);
                    }
                }
            }

            return restriction;
        }


        /// 開催日、終了日を算出する。
	protected void InitializeDungeonEventTimeRange() {
	  // Hunt dungeons take the full span of all events; other types take the span of events linked
	  // around the current time.
	  if(type != (UInt32)StageType.DUNGEON_TYPE_HUNT) {
	    InitializeEventTimeRange();
	  }
	  else {
	    InitializeHuntEventTimeRange();
	  }
	}

	protected void InitializeEventTimeRange() {
	  // The flag is set before the null checks, so with no events both dates keep 0 and the
	  // calculation is not retried.
	  _initialzedDungeonEventTime = true;
	  
	  if(_data == null) { return; }
	  if(_data.events == null) { return; }

	  // 現在時刻を起点に、前後に連続するイベント期間をつなげて範囲を広げる
	  _dungeonStartDate = _dungeonEndDate = TimeUtils.LongToUint( _client.CurrentRemoteTime );
	  
	  MasterDungeonEventData data = null;
	  bool isContinue = false;

	  do {
	    isContinue = false;

	    foreach( var key in _data.events.Keys ) {
	      data = _data.events[key];
	      
	      // 前後一日の幅を持っているものは対象とする
	      if(data != null) {
		uint eventStartDate = data.startDate;
		uint eventEndDate = data.endDate;
		
		// Ranges are widened by one unit on each side, so an event that only touches the current
		// range (its end plus one equals the range start) is merged. Passes repeat until one
		// extends nothing. Example: now 100, A 50–99, B 20–49, B enumerated first: pass one skips
		// B and moves the start to 50 through A, pass two reaches B and moves it to 20, pass three
		// changes nothing. With no touching event the range stays [now, now].
		if(eventEndDate+1 >= _dungeonStartDate && eventStartDate-1 <= _dungeonEndDate) {
		}
		else {
		  continue;	  
		}

		if(eventStartDate < _dungeonStartDate) {
		  if(eventEndDate+1 >= _dungeonStartDate) {
		    _dungeonStartDate = eventStartDate;
		    isContinue = true; // まだあるかもしれないから、もう一回
		  }
		}
		if(eventEndDate > _dungeonEndDate) {
		  if(eventStartDate-1 <= _dungeonEndDate) {
		    _dungeonEndDate = eventEndDate;
		    isContinue = true;
		  }
		}
	      }
	    }
	    
	  } while(isContinue == true);
	}

	protected void InitializeHuntEventTimeRange() {
	  // Starts inverted so the first event sets both ends; with no events the range stays
	  // uint.MaxValue to 0 and the inside-range test in GetPublishStatus never holds.
	  _dungeonStartDate = uint.MaxValue;
	  _dungeonEndDate = 0;

	  _initialzedDungeonEventTime = true;
	  if(_data == null) { return; }
	  if(_data.events == null) { return; }
	  
	  MasterDungeonEventData data = null;

	  foreach( var key in _data.events.Keys ) {
	    data = _data.events[key];
	    
	    if(data != null) {
	      uint eventStartDate = data.startDate;
	      uint eventEndDate = data.endDate;
	      
	      if(eventStartDate < _dungeonStartDate) {
		_dungeonStartDate = eventStartDate;
	      }
	      if(eventEndDate > _dungeonEndDate) {
		_dungeonEndDate = eventEndDate;
	      }
	    }
	  }
	}

        /// ハント専用
        /// パブリッシュ中かどうか
        public uint GetPublishStatus()
        {
            // Results match PublishStatus, bounds inclusive: 2 inside the event range for any
            // type, and only for type 3, 3 after the range but within publishEnd and 1 before it
            // but from publishStart; otherwise 0. Example: events 100–200, publish window 50–300:
            // now 250 gives 3, now 60 gives 1, now 320 gives 0.
            uint nowDate = TimeUtils.LongToUint( _client.CurrentRemoteTime );

            uint eventStartDate = TimeUtils.LongToUint(this.DungeonStartDate);
            uint eventEndDate = TimeUtils.LongToUint(this.DungeonEndDate);

            if (nowDate >= eventStartDate && nowDate <= eventEndDate)
            {
                return 2u;
            }

            if (type==3)
            {
                uint startDate = TimeUtils.LongToUint(this.publishStart);
                uint endDate = TimeUtils.LongToUint(this.publishEnd);

                if (nowDate > eventEndDate && nowDate <= endDate)
                {
                    return 3;

                } else if(nowDate < eventStartDate && nowDate >= startDate) {
                    return 1;
                }
            }

            return default(uint);
        }


        /// <summary>
        /// Builds a hunt record with publishStart and publishEnd both 1 and the maps from testData2
        /// and testData3.
        /// </summary>
        protected MasterHuntDungeonData testData()
        {
            MasterHuntDungeonData data = new MasterHuntDungeonData
            {
                publishStart = 1,
                publishEnd = 1,
                huntReward = testData2(),
                trophyExchange = testData3()
            };

            return data;
        }


        #region ここから下はデバッグ用
        //デバッグ用
        protected MasterHuntPointRewardDataMap testData2()
        {
            // Fixed point-reward table: eight entries keyed 1000–1006 and 1008 with thresholds 100
            // to 800; two entries share the 400 threshold and only the second is flagged isHot.
            MasterHuntPointRewardDataMap data = new MasterHuntPointRewardDataMap();

            MasterHuntPointRewardData point = new MasterHuntPointRewardData();
            point.points = 100;

            MasterRewardData reward = new MasterRewardData();
            reward.type = 2;
            reward.coins = 100;

            point.reward = reward;

            data.Add(1000, point);

            point = new MasterHuntPointRewardData();

            point.points= 200;

            reward = new MasterRewardData();
            reward.type = 2;
            reward.coins = 5000;

            point.reward = reward;
            data.Add(1001, point);

            point = new MasterHuntPointRewardData();

            point.points= 300;

            reward = new MasterRewardData();
            reward.type = 2;
            reward.coins = 10000;

            point.reward = reward;
            data.Add(1002, point);

            point = new MasterHuntPointRewardData();

            point.points= 400;

            reward = new MasterRewardData();
            reward.type = 3;
            reward.characterId = 6027;
            reward.characterLevel = 1;
            reward.characterCount = 1;

            point.reward = reward;
            data.Add(1003, point);

            point = new MasterHuntPointRewardData();

            point.points= 400;

            reward = new MasterRewardData();
            reward.type = 3;
            reward.characterId = 6018;
            reward.characterLevel = 1;
            reward.characterCount = 3;

            point.reward = reward;
            point.isHot = true;
            data.Add(1004, point);

            point = new MasterHuntPointRewardData();

            point.points= 500;

            reward = new MasterRewardData();
            reward.type = 4;
            reward.friendPoints = 500;

            point.reward = reward;
            data.Add(1005, point);

            point = new MasterHuntPointRewardData();

            point.points= 600;

            reward = new MasterRewardData();
            reward.type = 5;
            reward.tickets = 5;

            point.reward = reward;
            data.Add(1006, point);

            point = new MasterHuntPointRewardData();

            point.points= 800;

            reward = new MasterRewardData();
            reward.type = 6;
            reward.huntTrophies = 3;

            point.reward = reward;
            data.Add(1008, point);

            return data;
        }

        protected MasterHuntTrophyExchangeDataMap testData3()
        {
            // Fixed trophy-exchange table: eight entries with counts 100 to 900 (no 800), each
            // with its own maxTimes; keys do not follow count order, as 1030 holds 600 and 1006
            // holds 700.
            MasterHuntTrophyExchangeDataMap data = new MasterHuntTrophyExchangeDataMap();

            MasterHuntTrophyExchangeData point = new MasterHuntTrophyExchangeData();
            point.count = 100;
            point.maxTimes = 5;

            MasterRewardData reward = new MasterRewardData();
            reward.type = 2;
            reward.coins = 100;

            point.reward = reward;

            data.Add(1000, point);

            point = new MasterHuntTrophyExchangeData();

            point.count = 200;
            point.maxTimes = 4;
            reward = new MasterRewardData();
            reward.type = 2;
            reward.coins = 5000;

            point.reward = reward;
            data.Add(1001, point);

            point = new MasterHuntTrophyExchangeData();

            point.count = 300;
            point.maxTimes = 3;
            reward = new MasterRewardData();
            reward.type = 2;
            reward.coins = 10000;

            point.reward = reward;
            data.Add(1002, point);

            point = new MasterHuntTrophyExchangeData();

            point.count = 400;
            point.maxTimes = 2;
            reward = new MasterRewardData();
            reward.type = 3;
            reward.characterId = 4095;
            reward.characterLevel = 1;
            reward.characterCount = 1;

            point.reward = reward;
            data.Add(1003, point);

            point = new MasterHuntTrophyExchangeData();

            point.count = 500;
            point.maxTimes = 1;
            reward = new MasterRewardData();
            reward.type = 3;
            reward.characterId = 6027;
            reward.characterLevel = 1;
            reward.characterCount = 3;

            point.reward = reward;
            point.isHot = true;
            data.Add(1010, point);

            point = new MasterHuntTrophyExchangeData();

            point.count = 600;
            point.maxTimes = 0;
            reward = new MasterRewardData();
            reward.type = 4;
            reward.friendPoints = 500;

            point.reward = reward;
            data.Add(1030, point);

            point = new MasterHuntTrophyExchangeData();

            point.count = 700;
            point.maxTimes = 10;
            reward = new MasterRewardData();
            reward.type = 5;
            reward.tickets = 5;

            point.reward = reward;
            data.Add(1006, point);

            point = new MasterHuntTrophyExchangeData();

            point.count = 900;
            point.maxTimes = 30;

            reward = new MasterRewardData();
            reward.type = 6;
            reward.huntTrophies = 50;

            point.reward = reward;
            data.Add(1008, point);

            return data;
        }

        #endregion



        #region 内部処理系
        /// 現在のサーバー時刻を取得する
        public uint GetNowDate()
        {
            // The same conversion CurrentEventId and GetPublishStatus perform inline.
            return TimeUtils.LongToUint(_client.CurrentRemoteTime);
        }
        #endregion

	/// <summary>
	/// Records a period entry by its three strings so CheckConnectSchedule can recognise entries
	/// already visited.
	/// </summary>
	public class DungeonScheduleData {
	    public string publishAt;
	    public string timeFrom;
	    public string timeTo;
	    
 	    public DungeonScheduleData(string publish, string from, string to) {
	      this.publishAt = publish;
	      this.timeFrom = from;
	      this.timeTo = to;
	    }
	    
	    public bool IsSameData(string publish, string from, string to) {
	      bool isSameData = false;
	      // String == compares contents ordinally, and two nulls compare equal.
	      if(this.publishAt == publish && this.timeFrom == from && this.timeTo == to) {
		isSameData = true;
	      }
	      return isSameData;
	    }
	}

    }
}
