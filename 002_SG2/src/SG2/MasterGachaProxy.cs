/*
 * Decides whether one gacha from the master data is open on the shared judge date, and how long it
 * stays open. The record is looked up once in the constructor, and every data property reads from
 * it. The gacha is checked against two lists: weekly entries keyed by day of week, and detailed
 * entries anchored on a publish date. IsPublish chooses one matching entry and records its
 * remaining open time. It then follows later entries that continue it without a gap, adding their
 * time until none is left. The two checked lists stop an entry from being counted twice.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SG2
{
    public class MasterGachaProxy : IMasterGachaData
    {
        /// <summary>
        /// Holds a copy of the three schedule strings, so a detailed entry that has already been
        /// counted in a chain can be found again by value.
        /// </summary>
        public class GachaScheduleData
        {
            public string publishAt;
            public string timeFrom;
            public string timeTo;


            public GachaScheduleData(string publish, string from, string to)
            {
                this.publishAt = publish;
                this.timeFrom = from;
                this.timeTo = to;
            }


            /// <summary>
            /// True only when all three strings are equal. C# string == compares contents, so a
            /// different instance with the same text still matches.
            /// </summary>
            public bool IsSameData(string publish, string from, string to)
            {
                bool ret = false;

                if (this.publishAt == publish &&
                    this.timeFrom == from &&
                    this.timeTo == to)
                {
                    ret = true;
                }

                return ret;
            }
        }

        public enum GachaType : uint
        {
            Rare = 1,
            Normal = 2,
        }
        protected UInt32 gachaId;
        protected MasterGachaData data;
        protected Client client;
        protected int remainOpenTime;
        /// <summary>
        /// Static, so one judge date is shared by every gacha proxy. It must be set before any
        /// schedule check reads DungeonJudgeDate.
        /// </summary>
        protected static JstDateTime dungeonJudgeDate;

        /// <summary>
        /// Both lists are replaced with new empty lists at the start of every IsPublish call.
        /// CheckConnectSchedule adds to them and needs them to be non-null.
        /// </summary>
        protected List<System.DayOfWeek> checkedWeeklySchedule;
        protected List<GachaScheduleData> checkedSchedule;

        public MasterGachaProxy(UInt32 id)
        {
            client = SG2Instance.Client;

            this.gachaId = id;
            var master = SG2Instance.Master;
            data = master.Data.gachas[gachaId];
        }

        /// <summary>
        /// The getter builds a new JstDateTime from the stored Date each time it is read, rather
        /// than returning the stored field.
        /// </summary>
        public static JstDateTime DungeonJudgeDate {
            get
            { return new JstDateTime(dungeonJudgeDate.Date); }
            set
            { dungeonJudgeDate = value; }
        }

        public List<System.DayOfWeek> CheckedWeeklySchedule
        {
            get { return checkedWeeklySchedule; }
            set { checkedWeeklySchedule = value; }
        }

        public List<GachaScheduleData> CheckedSchedule
        {
            get { return checkedSchedule; }
            set { checkedSchedule = value; }
        }

        public TranslatedString name {
            get
            { return this.data.name; }
        }

        public UInt32 number {
            get
            { return this.data.number; }
        }

        public UInt32 type {
            get
            { return this.data.type; }
        }

        public UInt32 price {
            get
            { return this.data.price; }
        }

        public bool isFirstFree
        {
            get
            { return this.data.isFirstFree; }
        }

        public UInt32 startDate {
            get
            { return this.data.startDate; }
        }

        public UInt32 endDate {
            get
            { return  this.data.endDate; }
        }

        public List<MasterGachaCharacterData> characters 
        {
            get { return  this.data.characters; }
        }

        public UInt32 bannerHeight 
        {
            get { return this.data.bannerHeight; }
        }

        public UInt32 resourceId 
        {
            get
            {
                return this.data.bannerHeight;
            }
        }
		
        public UInt32 tickets
        {
            get { return this.data.tickets; }
        }

        public UInt32 maxSpinTimeFreeBonus 
        {
            get { return this.data.maxSpinTimeFreeBonus; }
        }

        public UInt32 maxSpinTimes
        {
            get { return this.data.maxSpinTimes; }
        }

        public UInt32[] stepUpPrices
        {
            get { return data.stepUpPrices; }
        }

        public bool IsPremiumGacha
        {
            get
            {
                return this.data.IsPremiumGacha;
            }
        }

        public bool IsFriendGacha
        {
            get
            {
                return this.data.IsFriendGacha;
            }
        }

        public bool IsStepUpGacha
        {
            get { return this.data.IsStepUpGacha; }
        }

        //週間スケジュール
        public MasterGachaWeeklyScheduleData[] weeklyScheduleData
        {
            get { return data.weeklyScheduleData; }
        }

        //詳細スケジュール
        public MasterGachaScheduleData[] scheduleData
        {
            get { return data.scheduleData; }
        }
        /// <summary>
        /// Only written by CheckWeeklySchedule, CheckSchedule and the chaining step. When IsPublish
        /// finds no schedule data, the value from an earlier call is kept.
        /// </summary>
        public int RemainOpenTime { get { return remainOpenTime; } }

        public MasterPickupGachaCharacterDataMap[] pickupCharacters
        {
            get { return data.pickupCharacters; }
        }

        public bool IsValid()
        {
            bool ret = false;

            return ret;
        }

        public string gachaCategory
        {
            get { return data.gachaCategory; }
        }

        public MasterStepupInfoData stepupInfo
        {
            get { return data.stepupInfo; }
        }

        //週間スケジュールのチェック
        protected MasterGachaWeeklyScheduleData GetValidWeeklySchedule()
        {
            // Returns the first weekly entry whose window holds the judge date and whose day of
            // week matches that date's day. Returns null when there is no match or no weekly data.
            var weeklySchedule = data.weeklyScheduleData;
            MasterGachaWeeklyScheduleData validSchedule = null;

            if (weeklySchedule != null)
            {
                // Every weekly window is built from the judge date itself, because weekly entries
                // carry times but no date of their own.
                JstDateTime time = DungeonJudgeDate;

                for (int i = 0; i < weeklySchedule.Length; ++i)
                {
                    //開始日と終了日で判定
                    JstDateTime timeFrom = ScheduleManager.GetScheduleValidTime(time, weeklySchedule[i].timeFrom);
                    JstDateTime timeTo = ScheduleManager.GetScheduleValidTime(time, weeklySchedule[i].timeTo);

                    //dataからくる終了日がInt32の範囲外の時、AdjustScheduleEndTimeの判定のときに範囲外となるので、事前に補正が必要
                    timeTo = ScheduleManager.AdjustScheduleEndTime(timeTo, weeklySchedule[i].timeTo);

                    // The window includes its start and excludes its end. A judge date equal to
                    // timeTo falls outside.
                    if (timeFrom.Date <= time.Date && time.Date < timeTo.Date)
                    {
                        // A window can hold the date and still be skipped here, because the entry
                        // only counts on its own day of week.
                        if (weeklySchedule[i].GetDayOfWeekKind() == time.Date.DayOfWeek)
                        {
                            validSchedule = weeklySchedule[i];
                            break;
                        }
                    }
                }
            }

            return validSchedule;
        }

        //詳細スケジュールのチェック
        public MasterGachaScheduleData GetValidSchedule()
        {
            // Works like the weekly lookup, but each window is anchored on the entry's publishAt
            // date and there is no day-of-week test. The first match wins.
            var schedule = data.scheduleData;
            MasterGachaScheduleData validSchedule = null;

            if (schedule != null)
            {
                for (int i = 0; i < schedule.Length; ++i)
                {
                    JstDateTime time = DungeonJudgeDate;
                    JstDateTime publishAt = ScheduleManager.ConvertSchedulePublishAtToDate(schedule[i].publishAt);

                    //開始日と終了日で判定
                    JstDateTime timeFrom = ScheduleManager.GetScheduleValidTime(publishAt, schedule[i].timeFrom);
                    JstDateTime timeTo = ScheduleManager.GetScheduleValidTime(publishAt, schedule[i].timeTo);

                    //dataからくる終了日がInt32の範囲外の時、AdjustScheduleEndTimeの判定のときに範囲外となるので、事前に補正が必要
                    timeTo = ScheduleManager.AdjustScheduleEndTime(timeTo, schedule[i].timeTo);

                    // Same half-open range as the weekly check: from is included, to is excluded.
                    if (timeFrom.Date <= time.Date && time.Date < timeTo.Date)
                    {
                        validSchedule = schedule[i];
                        break;
                    }
                }
            }

            return validSchedule;
        }

        /// <summary>
        /// スケジュールが連続しているかチェックする
        /// </summary>
        protected void CheckConnectSchedule(JstDateTime previousEndDate, string previousTimeTo)
        {
            // Recursively extends the open time. It looks for one weekly entry and one detailed
            // entry that continue without a gap from previousEndDate and previousTimeTo. Any match
            // is marked as checked before anything else happens. Each recursion therefore adds a
            // new day of week or a new detailed triple, so the chain ends once no unchecked entry
            // continues it.
            var weeklySchedule = data.weeklyScheduleData;
            var schedule = data.scheduleData;

            int addRemainOpenTime = 0; //次の週間超限イベント開催終了時間
            // These starting values are never passed on. Recursion only happens when a weekly
            // match, or a detailed match with no weekly candidate, has overwritten them.
            JstDateTime nextEndTime = new JstDateTime(DateTime.MaxValue); //次の週間超限イベント終了時/
            string nextTimeTo = string.Empty; //次の週間超限イベントスケジュール
            bool isContinueSchedule = false;
            MasterGachaWeeklyScheduleData nextWeeklySchedule = null;//次の週間超限イベントスケジュール

            //週間超限の確認
            if (weeklySchedule != null)
            {
                for (int i = 0; i < weeklySchedule.Length; ++i)
                {
                    // Each day of week is checked only once. A second weekly entry for a day
                    // already in the list is skipped, even if its times are different.
                    if (CheckedWeeklySchedule.Contains(weeklySchedule[i].GetDayOfWeekKind()))
                    {
                        continue; //既にチェックがすんでいるスケジュールは除外
                    }

                    //連続するスケジュールかどうか
                    if (ScheduleManager.IsContinuityWeeklySchedule(
                        previousEndDate.Date.DayOfWeek
                        , weeklySchedule[i].GetDayOfWeekKind()
                        , previousTimeTo, weeklySchedule[i].timeFrom, weeklySchedule[i].timeTo))
                    {
                        // The day is marked before the time is added, so a later recursion cannot
                        // pick the same weekly entry again.
                        CheckedWeeklySchedule.Add(weeklySchedule[i].GetDayOfWeekKind());

                        addRemainOpenTime = ScheduleManager.GetNextGachaWeeklyScheduleRemainOpenTime(
                            previousEndDate, previousTimeTo, weeklySchedule[i]);

                        // When the next entry falls on the following day of the week, the base
                        // date moves forward one day before the end time is worked out. Otherwise
                        // the new end time would be computed on the previous entry's date.
                        JstDateTime time = previousEndDate;
                        if (ScheduleManager.IsNextDayOfWeek(previousEndDate.Date.DayOfWeek, weeklySchedule[i].GetDayOfWeekKind()))
                        {
                            //終了日が9:00以前まで開催時は、日付をプラスする
                            time.Date = time.Date.AddDays(1);
                        }
                        //今回のスケジュールが終わった時間(ダンジョン的には始まる時間)で計算した、終了時刻を保存
                        nextEndTime = ScheduleManager.GetScheduleValidTime(time, weeklySchedule[i].timeTo);
                        nextTimeTo = weeklySchedule[i].timeTo;
                        nextWeeklySchedule = weeklySchedule[i];
                        isContinueSchedule = true;
                        break;
                    }
                }
            }

            //詳細スケジュールの確認
            if (schedule != null)
            {
                for (int i = 0; i < schedule.Length; ++i)
                {
                    bool isCheck = false;
                    // A linear search by value. A detailed entry counts as done when an earlier
                    // step has recorded a triple with the same publishAt, timeFrom and timeTo.
                    for (int j = 0; j < CheckedSchedule.Count; ++j)
                    {
                        if (CheckedSchedule[j].IsSameData(schedule[i].publishAt, schedule[i].timeFrom, schedule[i].timeTo))
                        {
                            isCheck = true;
                            break;
                        }
                    }

                    if (isCheck)
                    {
                        continue; //既にチェックがすんでいるスケジュールは除外
                    }

                    JstDateTime publichAt = ScheduleManager.ConvertSchedulePublishAtToDate(schedule[i].publishAt);
                    //連続するスケジュールかどうか
                    if (ScheduleManager.IsContinuitySchedule(previousEndDate, publichAt
                        , previousTimeTo, schedule[i].timeFrom, schedule[i].timeTo))
                    {
                        // The triple is recorded even when the weekly match is kept as the
                        // continuation below.
                        CheckedSchedule.Add(new GachaScheduleData(schedule[i].publishAt, schedule[i].timeFrom, schedule[i].timeTo));

                        //例：
                        //来月も超限やるよということで確定される前に、イベント跨ぎが規定されているルーレットが設置されたパターン
                        //一番最後の未来イベントより大きい値を求める
                        if (nextWeeklySchedule == null || ScheduleManager.IsFutureTime(schedule[i].timeTo, nextWeeklySchedule.timeTo))
                        {
                            // The detailed entry replaces the weekly candidate in two cases: when
                            // there is no weekly candidate, or when IsFutureTime holds for its
                            // timeTo compared with the weekly entry's timeTo. Both the added time
                            // and the next end point then come from the detailed entry.
                            addRemainOpenTime = ScheduleManager.GetNextGachaScheduleRemainOpenTime(
                                previousEndDate, previousTimeTo, schedule[i]);
                            nextEndTime = ScheduleManager.GetScheduleValidTime(publichAt, schedule[i].timeTo);
                            nextTimeTo = schedule[i].timeTo;
                        }

                        isContinueSchedule = true;
                        break;
                    }
                }
            }

            if (isContinueSchedule)
            {
                // The open time adds up over the chain. If there are two links adding 3 and 5, and
                // the first check set 10, the total becomes 18.
                remainOpenTime += addRemainOpenTime;
                // The next step starts from the end of the link just accepted, not from the
                // original end date.
                CheckConnectSchedule(nextEndTime, nextTimeTo);
            }
        }

        /// <summary>
        /// 有効な情報を保持しているか
        /// </summary>
        public bool IsExistSchedule()
        {
            // True when either schedule array has at least one entry. Both arrays null or empty
            // means no schedule check is needed.
            bool ret = false;

            // Non-empty weekly data is enough to make the result true. The detailed check below
            // can only set it to true as well.
            if (data.weeklyScheduleData != null && 0 < data.weeklyScheduleData.Length)
            {
                ret = true;
            }

            if (data.scheduleData != null && 0 < data.scheduleData.Length)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// 週間スケジュールチェック
        /// </summary>
        protected bool CheckWeeklySchedule()
        {
            // Sets the open time from the weekly entry valid on the judge date, then extends it
            // through any entries that continue it. Returns false when no weekly entry is valid.
            bool ret = false;

            if (data.weeklyScheduleData != null)
            {
                MasterGachaWeeklyScheduleData validSchedule = GetValidWeeklySchedule();

                if (validSchedule != null)
                {
                    // The starting entry's day is recorded first, so the chain cannot loop back
                    // into it.
                    CheckedWeeklySchedule.Add(validSchedule.GetDayOfWeekKind());
                    // Assigned with =, not +=, so this resets any total left from an earlier check
                    // before the chain adds to it.
                    remainOpenTime = ScheduleManager.GetDungeonEventScheduleRemainOpenTime(DungeonJudgeDate, validSchedule.timeTo);
                    ret = true;
                    // The weekly chain starts from the judge date, because a weekly window has no
                    // date of its own.
                    CheckConnectSchedule(DungeonJudgeDate, validSchedule.timeTo);
                }
            }

            return ret;
        }

        /// <summary>
        /// スケジュールチェック
        /// </summary>
        protected bool CheckSchedule()
        {
            // Does the same as CheckWeeklySchedule for a detailed entry. The chain starts from
            // that entry's actual end time, worked out from its publishAt date.
            bool ret = false;

            if (data.scheduleData != null)
            {
                var validSchedule = GetValidSchedule();

                if (validSchedule != null)
                {
                    CheckedSchedule.Add(new GachaScheduleData(validSchedule.publishAt, validSchedule.timeFrom, validSchedule.timeTo));
                    ret = true;
                    remainOpenTime = ScheduleManager.GetDungeonEventScheduleRemainOpenTime(DungeonJudgeDate, validSchedule.timeTo);
                    JstDateTime publishAt = ScheduleManager.ConvertSchedulePublishAtToDate(validSchedule.publishAt);
                    JstDateTime timeTo = ScheduleManager.GetScheduleValidTime(publishAt, validSchedule.timeTo);
                    // previousEndDate here is the real end of the matched entry, unlike the weekly
                    // path, which passes the judge date.
                    CheckConnectSchedule(timeTo, validSchedule.timeTo);
                }
            }

            return ret;
        }

        /// <summary>
        /// Decision table: no schedule data gives true. Only a weekly match, or only a detailed
        /// match, runs that check. Both matching runs the check whose timeTo is judged later by
        /// IsFutureTime. Neither matching gives false.
        /// </summary>
        public bool IsPublish()
        {
            bool ret = true; //データがない場合はチェックする必要はない

            if (IsExistSchedule()) //チェックが必要かどうか
            {
                var weeklayScheduleValid = GetValidWeeklySchedule(); //週間スケジュールの検証
                var scheduleValid = GetValidSchedule(); //詳細スケジュールの検証
                // The checked lists are reset only after the two lookups and before any Check
                // method runs, because the chaining needs empty lists for this call.
                CheckedWeeklySchedule = new List<DayOfWeek>();
                CheckedSchedule = new List<GachaScheduleData>();

                if (weeklayScheduleValid != null && scheduleValid == null)
                {
                    if (CheckWeeklySchedule() == false)
                    {
                        ret = false;
                    }
                }
                else if (weeklayScheduleValid == null && scheduleValid != null)
                {
                    if (CheckSchedule() == false)
                    {
                        ret = false;
                    }
                }
                else if (weeklayScheduleValid != null && scheduleValid != null)
                {
                    //どちらもValidな場合、有効期限が大きいほうを採用する。
                    if (ScheduleManager.IsFutureTime(weeklayScheduleValid.timeTo, scheduleValid.timeTo))
                    {
                        if (CheckWeeklySchedule() == false)
                        {
                            ret = false;
                        }
                    }
                    else
                    {
                        if (CheckSchedule() == false)
                        {
                            ret = false;
                        }
                    }
                }
                else
                {
                    // Schedule data exists but no entry covers the judge date, so the gacha is
                    // treated as closed.
                    ret = false;
                }
            }

            return ret;
        }
    }
}
