/*
 * Wraps a set of multiplayer, shop, character, data-transfer, device and hunt-trophy server
 * endpoints, each in a ClientAPI subclass that holds one request, posts it to a fixed path through
 * _CallAPI, and hands the caller's callback an APIError that is null on success. Some classes only
 * keep the reply, which callers read through Response once the callback has run. Others give the
 * reply, or in one case the request, to a static ReadUserData that User.UpdateData runs against
 * the current UserData, and the APIError that UpdateData returns becomes the error the callback
 * receives. The ReadUserData methods fold several UserData.Read calls into one bool: &= makes a
 * read run whatever came before it, while && skips every later read once one returns false. Each
 * failure is logged through Dbg.Error just before the callback.
 */
using UnityEngine;

namespace SG2
{
	///////////////////////////////////////////////////////////////////////////
	public class MultiPlayCharacterAPI : ClientAPI<MultiPlayCharacterRequest, MultiPlayCharacterResponse>
	{
		/// <summary>
		/// The request given to the constructor. Execute sends this same object, so any change made
		/// to it before Execute is what gets posted.
		/// </summary>
		protected MultiPlayCharacterRequest _request = null;
		/// <summary>
		/// Stays null until a reply arrives with no error. The callback fills it before calling
		/// OnFinshed, so Response can already be read inside that callback.
		/// </summary>
		protected MultiPlayCharacterResponse _response = null;

		#region - PROPERTY -
		/// <summary>
		/// Reads null before Execute's callback has run, and after a failed call.
		/// </summary>
		public MultiPlayCharacterResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public MultiPlayCharacterAPI(MultiPlayCharacterRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -
		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			// Nothing here is written into UserData. The reply is only stored, and callers read it
			// through Response.
			_CallAPI("multiplay/character/find", _request,
				delegate (APICall<MultiPlayCharacterRequest, MultiPlayCharacterResponse> apiCall)
				{
					APIError err = apiCall.Error;

					// The two checks are exclusive. On success the reply is stored; on failure the
					// error is logged. Either way the callback then receives err.
					if (err == null)
					{
						_response = apiCall.Response;
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(MultiPlayCharacterAPI).Name + ": " + err);
					}

					// Runs on both paths, so a caller must test err for null before it trusts
					// Response.
					OnFinshed(err);
				}
			);
		}
		#endregion
	}

	///////////////////////////////////////////////////////////////////////////
	public class MultiPlayCreateRoomAPI : ClientAPI<MultiPlayCreateRoomRequest, MultiPlayCreateRoomResponse>
	{
		protected MultiPlayCreateRoomRequest _request = null;
		protected MultiPlayCreateRoomResponse _response = null;

		#region - PROPERTY -
		public MultiPlayCreateRoomResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public MultiPlayCreateRoomAPI(MultiPlayCreateRoomRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -
		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			// Same shape as the character lookup. The reply is kept only for Response, and
			// UserData is left alone.
			_CallAPI("multiplay/room/create", _request,
				delegate (APICall<MultiPlayCreateRoomRequest, MultiPlayCreateRoomResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						_response = apiCall.Response;
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(MultiPlayCreateRoomAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}
		#endregion
	}

	///////////////////////////////////////////////////////////////////////////
	public class MultiPlayFindRoomAPI : ClientAPI<MultiPlayFindRoomRequest, MultiPlayFindRoomResponse>
	{
		protected MultiPlayFindRoomRequest _request = null;
		protected MultiPlayFindRoomResponse _response = null;

		#region - PROPERTY -
		public MultiPlayFindRoomResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public MultiPlayFindRoomAPI(MultiPlayFindRoomRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -
		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			// Stores the room list reply for Response on success. UserData is not touched.
			_CallAPI("multiplay/room/find", _request,
				delegate (APICall<MultiPlayFindRoomRequest, MultiPlayFindRoomResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						_response = apiCall.Response;
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(MultiPlayFindRoomAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}
		#endregion
	}

	///////////////////////////////////////////////////////////////////////////
	public class MultiPlayQuestStartAPI : ClientAPI<MultiPlayQuestStartRequest, MultiPlayQuestStartResponse>
	{
		protected MultiPlayQuestStartRequest _request = null;
		protected MultiPlayQuestStartResponse _response = null;

		#region - PROPERTY -
		public MultiPlayQuestStartResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public MultiPlayQuestStartAPI(MultiPlayQuestStartRequest request)
		{
			_request = request;
			_response = null;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			// Unlike the lookups above, a successful start also updates local user data. The call
			// counts as failed if either the server call or the local update fails.
			_CallAPI("multiplay/quest/start", _request,
				delegate (APICall<MultiPlayQuestStartRequest, MultiPlayQuestStartResponse> apiCall)
				{
					APIError err = apiCall.Error;
					if (err == null)
					{
						// Stored first because the lambda passed to UpdateData reads _response,
						// not apiCall.Response.
						_response = apiCall.Response;
						// UpdateData's APIError replaces err. A problem applying the reply
						// therefore reaches the log and the callback the same way a network error
						// does.
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(_request, _response, curData, now), true);
					}

					if (err == null)
					{
					}
					else
					{
						Dbg.Error("SG2." + typeof(UserQuestStartAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// Stamina is always read. Score is read only if ReadStamina returned true. For example, if
		/// stamina fails, the score is left as it was and the method returns false.
		/// </summary>
		public static bool ReadUserData(MultiPlayQuestStartRequest request, MultiPlayQuestStartResponse response, UserData curData, uint now)
		{
			bool result = true;
			result &= curData.ReadStamina(response.stamina, now);
			result = result && curData.ReadScore(response.score, now);
			return result;
		}

		#endregion
	}

	///////////////////////////////////////////////////////////////////////////
	public class MultiPlayQuestValidateAPI : ClientAPI<MultiPlayQuestValidateRequest, MultiPlayQuestValidateResponse>
	{
		protected MultiPlayQuestValidateRequest _request = null;
		protected MultiPlayQuestValidateResponse _response = null;

		#region - PROPERTY -
		public MultiPlayQuestValidateResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public MultiPlayQuestValidateAPI(MultiPlayQuestValidateRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -
		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			_CallAPI("multiplay/quest/validate", _request,
				delegate (APICall<MultiPlayQuestValidateRequest, MultiPlayQuestValidateResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						_response = apiCall.Response;
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(MultiPlayQuestValidateAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}
		#endregion
	}

	///////////////////////////////////////////////////////////////////////////
	public class MultiPlayQuestWinAPI : ClientAPI<MultiPlayQuestWinRequest, MultiPlayQuestWinResponse>
	{
		protected MultiPlayQuestWinRequest _request = null;
		protected MultiPlayQuestWinResponse _response = null;

		#region - PROPERTY -
		public MultiPlayQuestWinResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public MultiPlayQuestWinAPI(MultiPlayQuestWinRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			// A win reply carries the widest set of user fields in this document. All of them are
			// applied through ReadUserData after the server reports success.
			_CallAPI("multiplay/quest/win", _request,
				delegate (APICall<MultiPlayQuestWinRequest, MultiPlayQuestWinResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						_response = apiCall.Response;
						// The reply is stored before UpdateData runs because the lambda reads it
						// from _response.
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(_response, curData, now), true);
					}

					if (err == null)
					{
					}
					else
					{
						Dbg.Error("SG2." + typeof(MultiPlayQuestWinAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// Merges a win reply into curData. Profile and score are required, quest participations
		/// are always read, and every other field is applied only when present in the reply.
		/// </summary>
		public static bool ReadUserData(MultiPlayQuestWinResponse response, UserData curData, uint now)
		{
			bool result = true;
			// &= on a fresh true means ReadProfile is always called.
			result &= curData.ReadProfile(response.profile, now);
			// If either the profile read or the score read failed, the method returns false at
			// once, so none of the optional blocks below run.
			result = result && curData.ReadScore(response.score, now); if (result == false) return false;
			// Optional fields are applied only when present. From here on, && skips every later
			// read as soon as one returns false.
			if (response.stamina != null) result = result && curData.ReadStamina(response.stamina, now);
			if (response.stones != null) result = result && curData.ReadStones(response.stones, now);
			// Quest participations are read with no null check, unlike the fields around them.
			result = result && curData.ReadQuestParticipations(response.questParticipations, now);
			// Party and deck are applied together whenever either one is present. A reply carrying
			// only a deck therefore still calls ReadParty with a null party. The character
			// collection is read only inside this block.
			if (response.party != null || response.deck != null)
			{
				result = result && curData.ReadParty(response.party, now);
				result = result && curData.ReadDeck(response.deck, now);
				if (response.characterCollection != null) result = result && curData.ReadCharacterCollection(response.characterCollection, now);
			}
			if (response.tickets != null) result = result && curData.ReadTickets(response.tickets, now);
			if (response.huntScore != null) result = result && curData.ReadHuntScoreData(response.huntScore, now);
			if (response.huntScore != null) result = result && curData.ReadHuntDungeonId(response.huntDungeonId, now);
			// Achievements come last, so a failure in any earlier read skips them.
			if (response.achievements != null) result = result && curData.ReadAchievements(response.achievements, now);
			return result;
		}

		#endregion
	}

	///////////////////////////////////////////////////////////////////////////
	public class MultiplayQuestContinueAPI : ClientAPI<MultiPlayQuestContinueRequest, MultiPlayQuestContinueResponse>
	{
		/// <summary>
		/// There is no response field or Response property. The reply is used only to update
		/// UserData and is not kept.
		/// </summary>
		protected MultiPlayQuestContinueRequest _request = null;

		#region - CONSTRUCTOR -

		public MultiplayQuestContinueAPI(MultiPlayQuestContinueRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			_CallAPI("multiplay/quest/continue", _request,
				delegate (APICall<MultiPlayQuestContinueRequest, MultiPlayQuestContinueResponse> apiCall)
				{
					APIError err = apiCall.Error;
					if (err == null)
					{
						// The lambda takes the reply straight from apiCall, since this class has
						// no _response field.
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(_request, apiCall.Response, curData, now), true);
					}

					if (err == null)
					{
					}
					else
					{
						Dbg.Error("SG2." + typeof(UserQuestContinueAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}

		/// <summary>
		/// Applies only stones, and only when the reply carries them. A reply without stones leaves
		/// result true, so the update counts as successful.
		/// </summary>
		public static bool ReadUserData(MultiPlayQuestContinueRequest request, MultiPlayQuestContinueResponse response, UserData curData, uint now)
		{
			bool result = true;
			if (response.stones != null) result &= curData.ReadStones(response.stones, now);
			return result;
		}
		#endregion
	}

	///////////////////////////////////////////////////////////////////////////
	public class MultiplayQuestLoseAPI : ClientAPI<MultiPlayQuestLoseRequest, MultiPlayQuestLoseResponse>
	{
		protected MultiPlayQuestLoseRequest _request = null;

		#region - CONSTRUCTOR -

		public MultiplayQuestLoseAPI(MultiPlayQuestLoseRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			// Like continue, the reply is not kept. Only its quest participations are applied to
			// UserData.
			_CallAPI("multiplay/quest/lose", _request,
				delegate (APICall<MultiPlayQuestLoseRequest, MultiPlayQuestLoseResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(apiCall.Response, curData, now), true);
					}

					if (err == null)
					{
					}
					else
					{
						Dbg.Error("SG2." + typeof(UserQuestLoseAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// Applies quest participations with no null check. The result is exactly what
		/// ReadQuestParticipations returns.
		/// </summary>
		public static bool ReadUserData(MultiPlayQuestLoseResponse response, UserData curData, uint now)
		{
			bool result = true;
			result &= curData.ReadQuestParticipations(response.questParticipations, now);
			return result;
		}

		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class ShopExpandBoxAPI : ClientAPI<ShopExpandBoxRequest, ShopExpandBoxResponse>
	{
		/// <summary>
		/// The request is the only state kept. The reply is used once, to update UserData.
		/// </summary>
		protected ShopExpandBoxRequest _request = null;

		#region - CONSTRUCTOR -

		public ShopExpandBoxAPI(ShopExpandBoxRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			_CallAPI("shops/expandbox", _request,
				delegate (APICall<ShopExpandBoxRequest, ShopExpandBoxResponse> apiCall)
				{
					APIError err = apiCall.Error;
					if (err == null)
					{
						// The lambda takes the reply from apiCall, because nothing is stored on
						// the instance.
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(_request, apiCall.Response, curData, now), true);
					}

					if (err == null)
					{
					}
					else
					{
						Dbg.Error("SG2." + typeof(ShopExpandBoxAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}

		/// <summary>
		/// Each present field is applied with &amp;=, so every present field is read even after an
		/// earlier one fails. The result is false if any read failed. A reply with profile, stones
		/// and tickets all null returns true and changes nothing.
		/// </summary>
		public static bool ReadUserData(ShopExpandBoxRequest request, ShopExpandBoxResponse response, UserData curData, uint now)
		{
			bool result = true;
			if (response.profile != null) { result &= curData.ReadProfile(response.profile, now); }
			if (response.stones != null) { result &= curData.ReadStones(response.stones, now); }
			if (response.tickets != null) { result &= curData.ReadTickets(response.tickets, now); }

			return result;
		}

		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class ShopStaminaAPI : ClientAPI<ShopStaminaRequest, ShopStaminaResponse>
	{
		protected ShopStaminaRequest _request = null;

		#region - CONSTRUCTOR -

		public ShopStaminaAPI(ShopStaminaRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -
		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			// Buying stamina updates UserData from the reply. No Response property exists here.
			_CallAPI("shops/stamina", _request,
				delegate (APICall<ShopStaminaRequest, ShopStaminaResponse> apiCall)
				{
					APIError err = apiCall.Error;
					if (err == null)
					{
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(_request, apiCall.Response, curData, now), true);
					}

					if (err == null)
					{
					}
					else
					{
						Dbg.Error("SG2." + typeof(ShopStaminaAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}

		/// <summary>
		/// Stones use &amp;= and are read whenever present. Stamina is required and is read only if
		/// stones did not fail, and tickets then follow with &amp;&amp;. For example, if stones are
		/// present but ReadStones returns false, stamina and tickets are skipped and false is
		/// returned.
		/// </summary>
		public static bool ReadUserData(ShopStaminaRequest request, ShopStaminaResponse response, UserData curData, uint now)
		{
			bool result = true;

			if (response.stones != null) { result &= curData.ReadStones(response.stones, now); }
			result = result && curData.ReadStamina(response.stamina, now);
			if (response.tickets != null) { result = result && curData.ReadTickets(response.tickets, now); }

			return result;
		}

		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class ShopStoneCreateAPI : ClientAPI<ShopStoneCreateRequest, ShopStoneCreateResponse>
	{
		protected ShopStoneCreateRequest _request = null;
		protected ShopStoneCreateResponse _response = null;

		#region - PROPERTY -
		public ShopStoneCreateResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public ShopStoneCreateAPI(ShopStoneCreateRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -
		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			// The reply is kept only for Response. UserData is not changed by this call.
			_CallAPI("shops/stones/create", _request,
				delegate (APICall<ShopStoneCreateRequest, ShopStoneCreateResponse> apiCall)
				{
					APIError err = apiCall.Error;
					if (err == null)
					{
						_response = apiCall.Response;
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(ShopStoneCreateAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}
		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class ShopStoneDeleteAPI : ClientAPI<ShopStoneDeleteRequest, ShopStoneDeleteResponse>
	{
		protected ShopStoneDeleteRequest _request = null;
		protected ShopStoneDeleteResponse _response = null;

		#region - PROPERTY -
		public ShopStoneDeleteResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public ShopStoneDeleteAPI(ShopStoneDeleteRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			// Same as create: the reply is stored for Response on success, and no local user data
			// is changed.
			_CallAPI("shops/stones/delete", _request,
				delegate (APICall<ShopStoneDeleteRequest, ShopStoneDeleteResponse> apiCall)
				{
					APIError err = apiCall.Error;
					if (err == null)
					{
						_response = apiCall.Response;
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(ShopStoneDeleteAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}
		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class ShopStoneProcessAPI : ClientAPI<ShopStoneProcessRequest, ShopStoneProcessResponse>
	{
		protected ShopStoneProcessRequest _request = null;
		protected ShopStoneProcessResponse _response = null;

		#region - PROPERTY -
		public ShopStoneProcessResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public ShopStoneProcessAPI(ShopStoneProcessRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			// Stone processing both keeps its reply and applies stones from it to UserData.
			_CallAPI("shops/stones/process", _request,
				delegate (APICall<ShopStoneProcessRequest, ShopStoneProcessResponse> apiCall)
				{
					APIError err = apiCall.Error;
					// Assigned before the error check, so Response holds whatever apiCall.Response
					// is, even on a failed call. Callers should test err first.
					_response = apiCall.Response;
					if (err == null)
					{
						// The lambda reads apiCall.Response, which is the same reply just stored
						// in _response.
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(apiCall.Response, curData, now), true);
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(ShopStoneProcessAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}

		/// <summary>
		/// Applies only stones, and only when present. With no stones in the reply, the method
		/// returns true.
		/// </summary>
		public static bool ReadUserData(ShopStoneProcessResponse response, UserData curData, uint now)
		{
			bool result = true;
			if (response.stones != null) { result &= curData.ReadStones(response.stones, now); }
			return result;
		}
		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class UserCharactersEvolveAPI : ClientAPI<UserCharactersEvolveRequest, UserCharactersEvolveResponse>
	{
		protected UserCharactersEvolveRequest _request = null;

		#region - CONSTRUCTOR -

		public UserCharactersEvolveAPI(UserCharactersEvolveRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			// Evolving updates the user's score, party, deck, collection and party index from the
			// reply. The reply is not kept afterwards.
			_CallAPI("characters/evolve", _request,
				delegate (APICall<UserCharactersEvolveRequest, UserCharactersEvolveResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						// The reply is copied into a local that the lambda captures.
						UserCharactersEvolveResponse response = apiCall.Response;
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(response, curData, now), true);
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(UserCharactersEvolveAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// A strict chain: score, then party, deck, character collection and party index. The first
		/// read that returns false skips all the rest. None of these fields is checked for null.
		/// </summary>
		public static bool ReadUserData(UserCharactersEvolveResponse response, UserData curData, uint now)
		{
			bool result = true;
			result &= curData.ReadScore(response.score, now);
			result = result && curData.ReadParty(response.party, now);
			result = result && curData.ReadDeck(response.deck, now);
			result = result && curData.ReadCharacterCollection(response.characterCollection, now);
			result = result && curData.ReadPartyIndex(response.partyIndex, now);
			return result;
		}

		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class UserCharactersFavoriteSetAPI : ClientAPI<UserCharactersFavoriteSetRequest, UserCharactersFavoriteSetResponse>
	{
		protected UserCharactersFavoriteSetRequest _request = null;

		#region - CONSTRUCTOR -

		public UserCharactersFavoriteSetAPI(UserCharactersFavoriteSetRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			// Setting a favorite re-reads party, deck and party index from the reply. Nothing is
			// kept on the instance.
			_CallAPI("characters/favorite", _request,
				delegate (APICall<UserCharactersFavoriteSetRequest, UserCharactersFavoriteSetResponse> apiCall)
				{
					APIError err = apiCall.Error;
					if (err == null)
					{
						UserCharactersFavoriteSetResponse response = apiCall.Response;
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(response, curData, now), true);
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(UserCharactersFavoriteSetAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// Unlike the fortify and sell handlers, score is not read here. The three reads chain with
		/// &amp;&amp;, so a failed party read skips deck and party index.
		/// </summary>
		public static bool ReadUserData(UserCharactersFavoriteSetResponse response, UserData curData, uint now)
		{
			bool result = true;
			result &= curData.ReadParty(response.party, now);
			result = result && curData.ReadDeck(response.deck, now);
			result = result && curData.ReadPartyIndex(response.partyIndex, now);
			return result;
		}

		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class UserCharactersFortifyAPI : ClientAPI<UserCharactersFortifyRequest, UserCharactersFortifyResponse>
	{
		protected UserCharactersFortifyRequest _request = null;
		protected UserCharactersFortifyResponse _response = null;

		#region - PROPERTY -
		public UserCharactersFortifyResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public UserCharactersFortifyAPI(UserCharactersFortifyRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			// Fortify keeps its reply for Response and also applies it to UserData. The stored
			// reply is what the lambda reads.
			_CallAPI("characters/fortify", _request,
				delegate (APICall<UserCharactersFortifyRequest, UserCharactersFortifyResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						_response = apiCall.Response;
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(_response, curData, now), true);
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(UserCharactersFortifyAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// Score is read first with &amp;=, then party, deck and party index with &amp;&amp;, so
		/// any failed read stops the rest.
		/// </summary>
		public static bool ReadUserData(UserCharactersFortifyResponse response, UserData curData, uint now)
		{
			bool result = true;
			result &= curData.ReadScore(response.score, now);
			result = result && curData.ReadParty(response.party, now);
			result = result && curData.ReadDeck(response.deck, now);
			result = result && curData.ReadPartyIndex(response.partyIndex, now);
			return result;
		}

		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class UserCharactersPartySetAPI : ClientAPI<UserCharactersPartySetRequest, UserCharactersPartySetResponse>
	{
		protected UserCharactersPartySetRequest _request = null;

		#region - CONSTRUCTOR -

		public UserCharactersPartySetAPI(UserCharactersPartySetRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			// The server's reply is never read. Local data is taken from the request that was
			// sent, and only after the server reported no error.
			_CallAPI("characters/party/set", _request,
				delegate (APICall<UserCharactersPartySetRequest, UserCharactersPartySetResponse> apiCall)
				{
					APIError err = apiCall.Error;
					if (err == null)
					{
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(_request, curData, now), true);
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(UserCharactersPartySetAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// Writes the party and party index from the request into curData. A failed party read
		/// skips the party index.
		/// </summary>
		public static bool ReadUserData(UserCharactersPartySetRequest request, UserData curData, uint now)
		{
			bool result = true;
			result &= curData.ReadParty(request.party, now);
			result = result && curData.ReadPartyIndex(request.partyIndex, now);
			return result;
		}

		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class UserCharactersSellAPI : ClientAPI<UserCharactersSellRequest, UserCharactersSellResponse>
	{
		protected UserCharactersSellRequest _request = null;

		#region - CONSTRUCTOR -

		public UserCharactersSellAPI(UserCharactersSellRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			// Selling updates score and party data from the reply, which is not kept afterwards.
			_CallAPI("characters/sell", _request,
				delegate (APICall<UserCharactersSellRequest, UserCharactersSellResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						UserCharactersSellResponse response = apiCall.Response;
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(response, curData, now), true);
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(UserCharactersSellAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// Same chain as fortify: score, then party, deck and party index, each skipped once an
		/// earlier read fails.
		/// </summary>
		public static bool ReadUserData(UserCharactersSellResponse response, UserData curData, uint now)
		{
			bool result = true;
			result &= curData.ReadScore(response.score, now);
			result = result && curData.ReadParty(response.party, now);
			result = result && curData.ReadDeck(response.deck, now);
			result = result && curData.ReadPartyIndex(response.partyIndex, now);
			return result;
		}

		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class UserDataTransferAPI : ClientAPI<InheritingPrepareRequest, InheritingPrepareResponse>
	{
		protected InheritingPrepareRequest _request = null;
		protected InheritingPrepareResponse _response = null;

		#region - PROPERTY -
		public InheritingPrepareResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public UserDataTransferAPI(InheritingPrepareRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -
		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			// Only stores the prepare reply for Response. No UserData changes follow.
			_CallAPI("inheriting/prepare", _request,
				delegate (APICall<InheritingPrepareRequest, InheritingPrepareResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						_response = apiCall.Response;
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(UserDataTransferAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}
			);
		}
		#endregion
	}

	///////////////////////////////////////////////////////////////////////////
	public class UserDataTransferPerformAPI : ClientAPI<InheritingPerformRequest, InheritingPerformResponse>
	{
		protected InheritingPerformRequest _request = null;
		protected InheritingPerformResponse _response = null;

		#region - PROPERTY -
		public InheritingPerformResponse Response { get { return _response; } }
		#endregion

		#region - CONSTRUCTOR -

		public UserDataTransferPerformAPI(InheritingPerformRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -
		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinshed">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinshed)
		{
			// Four random bytes become an unsigned integer, and the remainder by 9999999 makes the
			// phrase a decimal string from 0 to 9999998, at most seven digits. A fresh phrase is
			// made on each Execute.
			byte[] randomBytes = new byte[4];
			new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(randomBytes);
			string passPhrase = (System.BitConverter.ToUInt32(randomBytes, 0) % 9999999).ToString();
			// The secret is derived from this same phrase, and both the secret-built AESCrypt and
			// the phrase go to _CallAPI. The two must therefore come from one phrase value.
			string apicode = SG2Instance.GetUserAPISecret(passPhrase);
			// Built with the derived secret, a null second argument, a size argument of 128, CBC
			// mode and PKCS7 padding.
			AESCrypt aes = new AESCrypt(apicode, null, 128, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
			// The arguments after the delegate pass null, the AESCrypt instance and the pass
			// phrase to _CallAPI. On success the reply is only stored for Response.
			_CallAPI("inheriting/perform", _request,
				delegate (APICall<InheritingPerformRequest, InheritingPerformResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						_response = apiCall.Response;
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(UserDataTransferPerformAPI).Name + ": " + err);
					}

					OnFinshed(err);
				}, null, aes, passPhrase
			);
		}
		#endregion
	}

	///////////////////////////////////////////////////////////////////////////
	public class UserDeviceUpdateAPI : ClientAPI<UserDeviceUpdateRequest, UserDeviceUpdateResponse>
	{
		protected UserDeviceUpdateRequest _request = null;

		#region - CONSTRUCTOR -

		public UserDeviceUpdateAPI(UserDeviceUpdateRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		/// <param name="OnFinished">結果受取りコールバック.</param>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			// Device update applies only the reply's environment block to UserData. The reply is
			// not kept.
			_CallAPI("users/device", _request,
				delegate (APICall<UserDeviceUpdateRequest, UserDeviceUpdateResponse> apiCall)
				{
					APIError err = apiCall.Error;

					if (err == null)
					{
						err = User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(apiCall.Response, curData, now), true);
					}

					if (err != null)
					{
						Dbg.Error("SG2." + typeof(UserDeviceUpdateAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// The result is exactly what ReadEnvironment returns for the reply's environment block.
		/// </summary>
		public static bool ReadUserData(UserDeviceUpdateResponse response, UserData curData, uint now)
		{
			bool result = true;
			result &= curData.ReadEnvironment(response.environment, now);
			return result;
		}

		/// <summary>
		/// Overwrites udId on the stored request object. Because Execute sends that same object,
		/// the new value is carried by any Execute that follows.
		/// </summary>
		public override void UpdateUdid(string udid)
		{
			_request.udId = udid;
		}

		#endregion	// FUNC
	}

	///////////////////////////////////////////////////////////////////////////
	public class UserHuntTrophyExchangeAPI : ClientAPI<HuntTrophyExchangeRequest, HuntTrophyExchangeResponse>
	{
		protected HuntTrophyExchangeRequest _request = null;
		/// <summary>
		/// Held on the instance but not exposed through a property. Only the UpdateData lambda
		/// reads it.
		/// </summary>
		protected HuntTrophyExchangeResponse _response = null;

		#region - CONSTRUCTOR -

		public UserHuntTrophyExchangeAPI(HuntTrophyExchangeRequest request)
		{
			_request = request;
		}
		#endregion

		#region - FUNC -

		/// <summary>
		/// Execute API.
		/// </summary>
		public override void Execute(System.Action<APIError> OnFinished)
		{
			_CallAPI("hunts/trophies/exchange", _request,
				delegate (APICall<HuntTrophyExchangeRequest, HuntTrophyExchangeResponse> apiCall)
				{
					APIError err = apiCall.Error;
					// Assigned before the error check, so the lambda below reads this call's
					// reply.
					_response = apiCall.Response;
					if (err == null)
					{
						User.UpdateData((UserData prevData, UserData curData, uint now) => ReadUserData(_request, _response, curData, now), true);
					}

					if (err == null)
					{
					}
					else
					{
						Dbg.Error("SG2." + typeof(UserHuntTrophyExchangeAPI).Name + ": " + err);
					}

					OnFinished(err);
				}
			);
		}

		/// <summary>
		/// Every field is optional. Score uses &amp;=, and the rest use &amp;&amp;, so after the
		/// first failed read every later present field is skipped. Party index is read only when a
		/// party is present, right after it.
		/// </summary>
		public static bool ReadUserData(HuntTrophyExchangeRequest request, HuntTrophyExchangeResponse response, UserData curData, uint now)
		{
			bool result = true;
			if (response.score != null) { result &= curData.ReadScore(response.score, now); }
			if (response.party != null) { result = result && curData.ReadParty(response.party, now); result = result && curData.ReadPartyIndex(response.partyIndex, now); }
			if (response.deck != null) { result = result && curData.ReadDeck(response.deck, now); }
			if (response.tickets != null) { result = result && curData.ReadTickets(response.tickets, now); }
			if (response.characterCollection != null) { result = result && curData.ReadCharacterCollection(response.characterCollection, now); }
			if (response.huntScore != null) { result = result && curData.ReadHuntScoreData(response.huntScore, now); }
			if (response.trophyRewardHistory != null) { result = result && curData.ReadHuntTrophyExchangeHistoryDataMap(response.trophyRewardHistory, now); }
			if (response.huntScore != null) { result = result && curData.ReadHuntDungeonId(response.huntDungeonId, now); }

			return result;
		}
		#endregion	// FUNC
	}
}
