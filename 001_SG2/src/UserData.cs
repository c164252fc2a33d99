/*
 * Holds one user's client-side game state as a protobuf contract, plus a table recording when each
 * part was last written. Most Read methods store the incoming value, stamp updateTimes under a
 * fixed key, then run the matching Validate method. A failed Validate method records its reason in
 * _lastValidationError. The freshness helpers read those stamps back to decide whether a part is
 * stale, or whether the nine-hour-shifted calendar day has changed since it was stamped.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using SG2;

namespace SG2 {
  /// <summary>
  /// The ProtoMember tag numbers identify fields in serialized data, so renumbering one sends
  /// earlier bytes into the wrong property. Members without ProtoMember, such as
  /// _lastValidationError, are not serialized.
  /// </summary>
  [ProtoContract]
  public sealed class UserData : IUserData {
    public UserData() {}
    /// <summary>
    /// Copies every serialized member from other; a null source leaves a default instance. Only
    /// updateTimes is rebuilt as a new dictionary, so stamps written to the copy leave the source's
    /// stamps alone. The other members are assigned directly. For example, the participationGacha
    /// list and the deck map are the same instances in both objects, and edits through one show in
    /// the other. _lastValidationError is not copied and starts at NoError.
    /// </summary>
    public UserData(UserData other) {
      if (other == null) {
        return;
      }
      authToken = other.authToken;
      registry = other.registry;
      profile = other.profile;
      environment = other.environment;
      stamina = other.stamina;
      score = other.score;
      stones = other.stones;
      party = other.party;
      deck = other.deck;
      questParticipations = other.questParticipations;
      gachaHistory = other.gachaHistory;
      currentQuestParticipation = other.currentQuestParticipation;
      helpers = other.helpers;
      friends = other.friends;
      friendRequests = other.friendRequests;
      friendMails = other.friendMails;
      serviceMails = other.serviceMails;
      contLoginRewards = other.contLoginRewards;
      helperReward = other.helperReward;
      partyIndex = other.partyIndex;
      tickets = other.tickets;
      dekaCoins = other.dekaCoins;
      isInviteInputAvailable = other.isInviteInputAvailable;
      characterCollection = other.characterCollection;
      ameba10 = other.ameba10;
      cumulativeLogin = other.cumulativeLogin;
      huntScore = other.huntScore;
      huntTrophyExchangeHistory = other.huntTrophyExchangeHistory;
      achievements = other.achievements;
      huntDungeonId = other.huntDungeonId;
      participationGacha = other.participationGacha;
      if (other.updateTimes != null) {
        updateTimes = new Dictionary<string, UInt32>(other.updateTimes);
      }
    }
    #region Fields
#region private NonSerialized
    /// <summary>
    /// Most recent validation failure, exposed through LastValidationError. Validate methods write
    /// it only on failure, so a later successful check leaves an older error in place.
    /// </summary>
    protected   UserDataValidationError _lastValidationError = UserDataValidationError.NoError;
#endregion
#region protected NonSerialized
    protected static DateTime EPOCH_TIME = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// 86400 seconds; ReadCumulativeLoginRewardData adds it to the server time to get the next
    /// login point.
    /// </summary>
    protected static uint ONE_DAY_SEC = 24 * 60 * 60;
#endregion
#region [Serialized(No=001)] updateTimes
    /// <summary>
    /// Maps a stamp key such as "profile" or "helperReward_servertime" to a seconds value written
    /// by SetValueUpdateTime. It stays null until the first stamp, and since it is serialized the
    /// stamps persist with the rest of the state.
    /// </summary>
    [ProtoMember(1, IsRequired = false)]
    public Dictionary<string,UInt32>      updateTimes {
      get;
      set;
    }
#endregion
#region [Serialized(No=002)] authToken
    [ProtoMember(2, IsRequired = false)]
    public string      authToken {
      get;
      set;
    }
#endregion
#region [Serialized(No=003)] registry
    [ProtoMember(3, IsRequired = false)]
    public UserRegistryData      registry {
      get;
      set;
    }
#endregion
#region [Serialized(No=004)] profile
    [ProtoMember(4, IsRequired = false)]
    public UserProfileData      profile {
      get;
      set;
    }
#endregion
#region [Serialized(No=005)] environment
    [ProtoMember(5, IsRequired = false)]
    public UserEnvironmentData      environment {
      get;
      set;
    }
#endregion
#region [Serialized(No=006)] stamina
    [ProtoMember(6, IsRequired = false)]
    public UserStaminaData      stamina {
      get;
      set;
    }
#endregion
#region [Serialized(No=007)] score
    [ProtoMember(7, IsRequired = false)]
    public UserScoreData      score {
      get;
      set;
    }
#endregion
#region [Serialized(No=008)] stones
    [ProtoMember(8, IsRequired = false)]
    public UserStoneData      stones {
      get;
      set;
    }
#endregion
#region [Serialized(No=009)] party
    [ProtoMember(9, IsRequired = false)]
    public UserPartyData      party {
      get;
      set;
    }
#endregion
#region [Serialized(No=010)] deck
    [ProtoMember(10, IsRequired = false)]
    public UserDeckData      deck {
      get;
      set;
    }
#endregion
#region [Serialized(No=011)] questParticipations
    [ProtoMember(11, IsRequired = false)]
    public UserQuestParticipationDataMap      questParticipations {
      get;
      set;
    }
#endregion
#region [Serialized(No=012)] helpers
    [ProtoMember(12, IsRequired = false)]
    public UserPublicProfileDataMap      helpers {
      get;
      set;
    }
#endregion
#region [Serialized(No=013)] friends
    [ProtoMember(13, IsRequired = false)]
    public UserPublicProfileDataMap      friends {
      get;
      set;
    }
#endregion
#region [Serialized(No=014)] friendRequests
    [ProtoMember(14, IsRequired = false)]
    public UserFriendRequestListHeadData      friendRequests {
      get;
      set;
    }
#endregion
#region [Serialized(No=015)] friendMails
    [ProtoMember(15, IsRequired = false)]
    public UserFriendMailListData      friendMails {
      get;
      set;
    }
#endregion
#region [Serialized(No=016)] serviceMails
    [ProtoMember(16, IsRequired = false)]
    public UserServiceMailDataMap      serviceMails {
      get;
      set;
    }
#endregion
#region [Serialized(No=017)] contLoginRewards
    [ProtoMember(17, IsRequired = false)]
    public UserContLoginRewardData      contLoginRewards {
      get;
      set;
    }
#endregion
#region [Serialized(No=018)] gachaHistory
    [ProtoMember(18, IsRequired = false)]
    public UserGachaHistoryDataMap      gachaHistory {
      get;
      set;
    }
#endregion
#region [Serialized(No=019)] partyIndex
    [ProtoMember(19, IsRequired = false)]
    public uint      partyIndex {
      get;
      set;
    }
#endregion
#region [Serialized(No=020)] currentQuestParticipation
    [ProtoMember(20, IsRequired = false)]
    public UserCurrentQuestParticipationData      currentQuestParticipation {
      get;
      set;
    }
#endregion
#region [Serialized(No=021)] helperReward
    [ProtoMember(21, IsRequired = false)]
    public UserHelperRewardData      helperReward {
      get;
      set;
    }
#endregion
#region [Serialized(No=022)] tickets
    [ProtoMember(22, IsRequired = false)]
    public UserTicketData      tickets {
      get;
      set;
    }
#endregion
#region [Serialized(No=023)] dekaCoins
    [ProtoMember(23, IsRequired = false)]
    public UserDekaCoinData      dekaCoins {
      get;
      set;
    }
#endregion
#region [Serialized(No=024)] isInviteInputAvailable
    [ProtoMember(24, IsRequired = false)]
    public bool      isInviteInputAvailable {
      get;
      set;
    }
#endregion
#region [Serialized(No=025)] characterCollection
    [ProtoMember(25, IsRequired = false)]
    public UserCharacterCollectionDataMap      characterCollection {
      get;
      set;
    }
#endregion
#region [Serialized(No=026)] ameba10
    [ProtoMember(26, IsRequired = false)]
    public Ameba10      ameba10 {
      get;
      set;
    }
#endregion
#region [Serialized(No=027)] cumulativeLogin
    [ProtoMember(27, IsRequired = false)]
    public UserCumulativeLoginInfo      cumulativeLogin {
      get;
      set;
    }
#endregion
#region [Serialized(No=028)] huntScore
    [ProtoMember(28, IsRequired = false)]
    public UserHuntScoreData      huntScore {
      get;
      set;
    }
#endregion
#region [Serialized(No=029)] huntTrophyExchangeHistory
    [ProtoMember(29, IsRequired = false)]
    public UserHuntTrophyExchangeHistoryDataMap      huntTrophyExchangeHistory {
      get;
      set;
    }
#endregion
#region [Serialized(No=030)] achievements
    [ProtoMember(30, IsRequired = false)]
    public UserAchievementDataMap      achievements {
      get;
      set;
    }
#endregion
#region [Serialized(No=031)] huntDungeonId
    [ProtoMember(31, IsRequired = false)]
    public uint      huntDungeonId {
      get;
      set;
    }
#endregion
#region [Serialized(No=032)] participationGacha
    [ProtoMember(32, IsRequired = false)]
    public List<UserParticipationGacha>      participationGacha {
      get;
      set;
    }
#endregion
    #endregion

    #region Properties
    public UserDataValidationError LastValidationError {
      get {
        return _lastValidationError;
      }
    }

    /// <summary>
    /// True once profile.status reaches 2, while IsFullyRegistered needs 3. A status of 2 therefore
    /// counts as registered but not fully registered, and a null profile counts as neither.
    /// </summary>
    public bool IsRegistered {
      get {
        return (((this.profile != null) && (this.profile.status >= 2)) ? true : false);
      }
    }

    public bool IsFullyRegistered {
      get {
        return (((this.profile != null) && (this.profile.status >= 3)) ? true : false);
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The pattern most Read methods share: store the value, stamp its key with now, then validate.
    /// The value is stored and stamped even when validation fails. A false result therefore means
    /// the object now holds the rejected value, with the reason in LastValidationError. A null or
    /// empty token fails.
    /// </summary>
    public bool ReadAuthToken(string data, uint now) {
      this.authToken = data;
      SetValueUpdateTime("authToken", now);
      return ValidateAuthToken();
    }

    public bool ValidateAuthToken() {
      if (!String.IsNullOrEmpty(this.authToken)) {
        return true;
      }
      _lastValidationError = UserDataValidationError.InvalidAuthToken;
      return false;
    }

    public bool ReadRegistry(UserRegistryData data, uint now) {
      this.registry = data;
      SetValueUpdateTime("registry", now);
      return ValidateRegistry();
    }

    /// <summary>
    /// A registry passes only when it exists and carries a non-empty userId.
    /// </summary>
    public bool ValidateRegistry() {
      if ((this.registry == null) || String.IsNullOrEmpty(this.registry.userId)) {
        _lastValidationError = UserDataValidationError.InvalidRegistry;
        return false;
      }
      return true;
    }

    public bool ReadProfile(UserProfileData data, uint now) {
      this.profile = data;
      SetValueUpdateTime("profile", now);
      return ValidateProfile();
    }

    public bool ValidateProfile() {
      if (this.profile == null) {
        _lastValidationError = UserDataValidationError.InvalidProfile;
        return false;
      }
      return true;
    }

    public bool ReadEnvironment(UserEnvironmentData data, uint now) {
      this.environment = data;
      SetValueUpdateTime("environment", now);
      return ValidateEnvironment();
    }

    public bool ValidateEnvironment() {
      if (this.environment == null) {
        _lastValidationError = UserDataValidationError.InvalidEnvironment;
        return false;
      }
      return true;
    }

    public bool ReadStamina(UserStaminaData data, uint now) {
      this.stamina = data;
      SetValueUpdateTime("stamina", now);
      return ValidateStamina();
    }

    public bool ValidateStamina() {
      if (this.stamina == null) {
        _lastValidationError = UserDataValidationError.InvalidStamina;
        return false;
      }
      return true;
    }

    public bool ReadScore(UserScoreData data, uint now) {
      this.score = data;
      SetValueUpdateTime("score", now);
      return ValidateScore();
    }

    public bool ValidateScore() {
      if (this.score == null) {
        _lastValidationError = UserDataValidationError.InvalidScore;
        return false;
      }
      return true;
    }

    public bool ReadStones(UserStoneData data, uint now) {
      this.stones = data;
      SetValueUpdateTime("stones", now);
      return ValidateStones();
    }

    public bool ValidateStones() {
      if (this.stones == null) {
        _lastValidationError = UserDataValidationError.InvalidStones;
        return false;
      }
      return true;
    }

    public bool ReadParty(UserPartyData data, uint now) {
      this.party = data;
      SetValueUpdateTime("party", now);
      return ValidateParty();
    }

    public bool ValidateParty() {
      if (this.party == null) {
        _lastValidationError = UserDataValidationError.InvalidParty;
        return false;
      }
      return true;
    }

    public bool ReadDeck(UserDeckData data, uint now) {
      this.deck = data;
      SetValueUpdateTime("deck", now);
      return ValidateDeck();
    }

    public bool ValidateDeck() {
      if (this.deck == null) {
        _lastValidationError = UserDataValidationError.InvalidDeck;
        return false;
      }
      return true;
    }

    public bool ReadQuestParticipations(UserQuestParticipationDataMap data, uint now) {
      this.questParticipations = data;
      SetValueUpdateTime("questParticipations", now);
      return ValidateQuestParticipations();
    }

    /// <summary>
    /// Always accepts, including a null map; the same holds for every Validate method here whose
    /// body only returns true.
    /// </summary>
    public bool ValidateQuestParticipations() {
      return true;
    }

    public bool ReadGachaHistory(UserGachaHistoryDataMap data, uint now) {
      this.gachaHistory = data;
      SetValueUpdateTime("gachaHistory", now);
      return ValidateGachaHistory();
    }

    public bool ValidateGachaHistory() {
      return true;
    }

    public bool ReadHelpers(UserPublicProfileDataMap data, uint now) {
      this.helpers = data;
      SetValueUpdateTime("helpers", now);
      return ValidateHelpers();
    }

    public bool ValidateHelpers() {
      if (this.helpers == null) {
        _lastValidationError = UserDataValidationError.InvalidHelpers;
        return false;
      }
      return true;
    }

    public bool ReadFriends(UserPublicProfileDataMap data, uint now) {
      this.friends = data;
      SetValueUpdateTime("friends", now);
      return ValidateFriends();
    }

    public bool ValidateFriends() {
      return true;
    }

    public bool ReadFriendRequests(UserFriendRequestListHeadData data, uint now) {
      this.friendRequests = data;
      SetValueUpdateTime("friendRequests", now);
      return ValidateFriendRequests();
    }

    public bool ValidateFriendRequests() {
      return true;
    }

    public bool ReadFriendMails(UserFriendMailListData data, uint now) {
      this.friendMails = data;
      SetValueUpdateTime("friendMails", now);
      return ValidateFriendMails();
    }

    public bool ValidateFriendMails() {
      return true;
    }

    public bool ReadServiceMails(UserServiceMailDataMap data, uint now) {
      this.serviceMails = data;
      SetValueUpdateTime("serviceMails", now);
      return ValidateServiceMails();
    }

    public bool ValidateServiceMails() {
      return true;
    }

    public bool ValidateParticipationGacha() {
      return true;
    }

    /// <summary>
    /// 自分の参加したガチャ情報を更新処理
    /// </summary>
    /// <param name="data">ガチャ情報のデータ</param>
    /// <returns>成功か失敗か</returns>
    public bool ReadParticipationGacha(List<UserParticipationGacha> data) {
      // Merges rather than replaces, and stamps no update time. A null list changes nothing, and
      // with no stored list the incoming list itself is adopted. Otherwise each incoming entry
      // copies applied and nextStep onto every stored entry with the same gachaId, or is appended
      // when none matches. Example: stored [id 1], incoming [id 1, id 5, id 5]. Id 1 is updated,
      // the first id 5 is appended, and the second id 5 then matches that appended entry and
      // overwrites its two fields instead of being added.
      if (data != null) {
        if (this.participationGacha == null) {
          this.participationGacha = data;
        } else {
          foreach (UserParticipationGacha item in data) {
            bool findFlag = true;
            foreach (UserParticipationGacha participationGachaItem in participationGacha) {
              if (item.gachaId == participationGachaItem.gachaId) {
                findFlag = false;
                participationGachaItem.applied = item.applied;
                participationGachaItem.nextStep = item.nextStep;
              }
            }
            if (findFlag) {
              participationGacha.Add(item);
            }
          }
        }
      }
      return ValidateParticipationGacha();
    }

    public bool ReadContLoginRewards(UserContLoginRewardData data, uint now, uint remoteTime) {
      // The stored rewards are replaced only when data is non-null and reports countUpdated;
      // otherwise the previous value stays. The server-time stamp below is written in both cases.
      if (data != null && data.countUpdated)
      {
        this.contLoginRewards = data;
      }
      SetValueUpdateTime("contLoginRewards_servertime", remoteTime);
      return ValidateContLoginRewards();
    }

    public bool ValidateContLoginRewards() {
      return true;
    }

    public bool ReadCumulativeLoginRewardData(UserCumulativeLoginRewardData data, uint remoteTime) {
      // Created even when data is null or not updated, so after this call cumulativeLogin is never
      // null.
      if (this.cumulativeLogin == null) 
      {
        this.cumulativeLogin = new UserCumulativeLoginInfo();
      }
      if (data != null && data.countUpdated)
      {
        this.cumulativeLogin.rewardData = data;
        this.cumulativeLogin.nextCount = data.NextCumulativeCount;
        // When the next count is exactly one past the current count, the next login point is one
        // day after the server time; otherwise it is 0. Example: loginCumulativeCount 4,
        // NextCumulativeCount 5 and remoteTime 1000 give nextLoginAt 87400. NextCumulativeCount 4
        // instead gives 0.
        if (data.NextCumulativeCount != (data.loginCumulativeCount + 1))
        {
          this.cumulativeLogin.nextLoginAt = 0;
        }
        else
        {
          this.cumulativeLogin.nextLoginAt = remoteTime + ONE_DAY_SEC;
        }
      }

      SetValueUpdateTime("cumulativeLoginRewards_servertime", remoteTime);
      return ValidateCumulativeLoginRewards();
    }

    public bool ValidateCumulativeLoginRewards() {
      return true;
    }


    /// <summary>
    /// Stamps two keys, the local now under helperReward and the server time under
    /// helperReward_servertime, so freshness can be measured against either clock.
    /// </summary>
    public bool ReadHelperReward(UserHelperRewardData data, uint now, uint remoteTime) {
      helperReward = data;
      SetValueUpdateTime("helperReward", now);
      SetValueUpdateTime("helperReward_servertime", remoteTime);
      return ValidateHelperReward();
    }

    /// <summary>
    /// Same two-clock stamping as ReadHelperReward, under the isInviteInputAvailable keys.
    /// </summary>
    public bool ReadIsInviteInputAvailable(bool data, uint now, uint remoteTime) {
      isInviteInputAvailable = data;
      SetValueUpdateTime("isInviteInputAvailable", now);
      SetValueUpdateTime("isInviteInputAvailable_servertime", remoteTime);
      return ValidateIsInviteInputAvailable();
    }

    public bool ValidateHelperReward() {
      return true;
    }

    public bool ReadTickets(UserTicketData data, uint now) {
      tickets = data;
      SetValueUpdateTime("tickets", now);
      return ValidateTickets();
    }

    public bool ValidateTickets() {
      return true;
    }

    public bool ReadCharacterCollection(UserCharacterCollectionDataMap data, uint now) {
      characterCollection = data;
      SetValueUpdateTime("characterCollection", now);
      return ValidateCharacterCollection();
    }

    public bool ReadHuntScoreData(UserHuntScoreData data, uint now) {
      this.huntScore = data;
      SetValueUpdateTime("huntScore", now);
      return ValidateHuntScoreData();
    }

    public bool ValidateHuntScoreData() {
      return true;
    }

    public bool ReadHuntTrophyExchangeHistoryDataMap(UserHuntTrophyExchangeHistoryDataMap data, uint now) {
      this.huntTrophyExchangeHistory = data;
      SetValueUpdateTime("huntTrophyExchangeHistory", now);
      return ValidateHuntTrophyExchangeHistoryDataMap();
    }

    public bool ValidateHuntTrophyExchangeHistoryDataMap() {
      return true;
    }

    public bool ReadHuntDungeonId(uint data, uint now) {
      this.huntDungeonId = data;
      SetValueUpdateTime("huntDungeonId", now);
      return ValidateHuntDungeonId();
    }

    public bool ValidateHuntDungeonId() {
      return true;
    }

    public bool ReadAchievements(UserAchievementDataMap data, uint now) {
      this.achievements = data;
      SetValueUpdateTime("achievements", now);
      return ValidateAchievements();
    }

    public bool ValidateAchievements() {
      return true;
    }

    public bool ValidateIsInviteInputAvailable() {
      return true;
    }

    public bool ValidateCharacterCollection() {
      return true;
    }

    public bool ReadPartyIndex(uint data, uint now) {
      partyIndex = data;
      SetValueUpdateTime("partyIndex", now);
      return ValidatePartyIndex();
    }

    public bool ValidatePartyIndex() {
      return true;
    }

    /// <summary>
    /// Clears every stamp but keeps the map allocated. Afterwards GetValueUpdateTime returns 0 and
    /// IsRemoteDateChange returns true for every key.
    /// </summary>
    public void ForgetValuesUpdateTimes() {
      if (updateTimes != null) {
        updateTimes.Clear();
      }
    }

    /// <summary>
    /// Returns 0 for a missing key or a missing map, so 0 reads as never stamped; a key explicitly
    /// stamped with 0 looks the same.
    /// </summary>
    public UInt32 GetValueUpdateTime(string name) {
      if ((this.updateTimes == null) || (!this.updateTimes.ContainsKey(name))) {
        return 0;
      }
      return this.updateTimes[name];
    }

    public void SetValueUpdateTime(string name, uint val) {
      if (this.updateTimes == null) {
        // Created lazily with room for 16 keys; the indexer assignment adds a new key or
        // overwrites an existing stamp.
        this.updateTimes = new Dictionary<string, UInt32>(16);
      }
      this.updateTimes[name] = val;
    }

    /// <summary>
    /// Elapsed seconds from the stamp to now. A stamp later than now yields UInt32.MaxValue, so it
    /// counts as maximally stale instead of wrapping around. An unstamped key gives now minus 0,
    /// that is now itself. Example: stamp 100 and now 160 give 60.
    /// </summary>
    public uint GetSecondsSinceLastUpdate(string name, uint now) {
      uint time = GetValueUpdateTime(name);
      if (time > now) {
        return UInt32.MaxValue;
      }
      return now - time;
    }

    /// <summary>
    /// Up to date only when strictly fewer than secs have passed; stamp 100, now 160 and secs 60
    /// give 60 &lt; 60, which is false. A future stamp maps to UInt32.MaxValue and so is never up
    /// to date. An unstamped key is up to date only while now itself is below secs.
    /// </summary>
    public bool IsValueUpToDate(string name, uint secs, uint now) {
      return (GetSecondsSinceLastUpdate(name, now) < secs);
    }

    /// <summary>
    /// Reports whether remoteTime falls on a different calendar day from the stored stamp once both
    /// are shifted by nine hours, and treats an unstamped key as changed. Example: a stamp at 14:59
    /// UTC shifts to 23:59, while a remoteTime one minute later shifts to 00:00 the next day, so
    /// the result is true.
    /// </summary>
    public bool IsRemoteDateChange(string name, uint remoteTime)
    {
        var refTime = GetValueUpdateTime(name);
        if (refTime == 0)
        {
            return true;
        }
        var beginningDate = CreateRemoteDateTime(remoteTime);
        var refDate = CreateRemoteDateTime(refTime);
        return !(beginningDate.Year == refDate.Year
          && beginningDate.Month == refDate.Month
          && beginningDate.Day == refDate.Day);
    }

    /// <summary>
    /// Turns seconds since the Unix epoch into a DateTime nine hours ahead of UTC, so days roll
    /// over at 15:00 UTC. The result still carries DateTimeKind.Utc, so only its calendar fields
    /// mean shifted local time.
    /// </summary>
    public DateTime CreateRemoteDateTime(uint remoteTime)
    {
        DateTime beginningTime = EPOCH_TIME.AddSeconds(remoteTime);
        const double JST_OFFSET = 9;
        return beginningTime.AddHours(JST_OFFSET);
    }


    #endregion
  }
}
