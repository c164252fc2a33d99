/*
 * Defines protobuf-net contract types for user records and for request and response messages.
 * ProtoMemberAttribute binds each serialized property or field to a numeric wire tag. Request and
 * response types carry a common block of tags 240 to 247 next to their own low-numbered fields.
 * Their ToLogString output starts with the LoggingUtils rendering of that block and then lists the
 * type's own fields. The dictionary and list subclasses add typed indexers that return null or
 * zero for a missing key instead of throwing. The types share no state and need no call order, but
 * changing any tag number changes the wire format.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.Text;

namespace SG2 {
	// SG2.UserGachaHistoryDataMap
	/// <summary cref="UserGachaHistoryData"/>
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserGachaHistoryDataMap : Dictionary<uint, UserGachaHistoryData>, global::System.Collections.IEnumerable, global::SG2.ILoggableObject, global::SG2.IUserGachaHistoryDataMap, global::System.Collections.Generic.IDictionary<uint, UserGachaHistoryData>, global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<uint, UserGachaHistoryData>>, global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<uint, UserGachaHistoryData>> {
		// Constructors
		public UserGachaHistoryDataMap() : base() {}

		// Properties



		// Methods
		public UserGachaHistoryData this[uint index] {
			// Declaring this indexer hides the inherited Dictionary indexer. Code that holds the
			// object as a plain Dictionary<uint, UserGachaHistoryData> reaches the base indexer,
			// which throws KeyNotFoundException for a missing key.
			get {
				// A missing key yields null, so a stored null value and an absent key look the
				// same here. Use ContainsKey to tell them apart.
				return ( ContainsKey( index ) ) ? ( base[ index ] ) : ( null );
			}
			set {
				// Adds the key when it is absent and replaces the value when it is present, so a
				// duplicate key never throws here.
				base[ index ] = value;
			}
		}
		/// <summary>
		/// Writes one entry per pair in the form &lt;gachaId=KEY,VALUE&gt;, with VALUE rendered by
		/// LoggingUtils.ObjectToString. Entries follow the dictionary's enumeration order, and an
		/// empty map gives an empty string.
		/// </summary>
		public string ToLogString() {
			var sb = new StringBuilder();
			foreach ( var kv in this ) {
				// After the first entry the buffer already holds at least "<gachaId=" and a
				// closing bracket, so the length test passes and a comma precedes each later
				// entry. For example, keys 3 and 7 give "<gachaId=3,...>,<gachaId=7,...>".
				if ( 1 < sb.Length ) { sb.Append( "," ); }
				sb.Append( "<gachaId=" );
				sb.Append( kv.Key );
				sb.Append( "," );
				sb.Append( LoggingUtils.ObjectToString( kv.Value ) );
				sb.Append( ">" );
			}
			return sb.ToString();
		}
		// Inner types

	}

	// SG2.UserHelperHistoryData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserHelperHistoryData {
		// Constructors
		public UserHelperHistoryData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = true)]
		public uint lastAccessAt;
		/// <summary>
		/// The members of this record are public fields rather than properties, and each is marked
		/// IsRequired = true. That asks protobuf-net to write the numeric fields even when they
		/// hold zero, unlike the optional members elsewhere in this file.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = true)]
		public uint helpCount;
		/// <summary>
		/// Nothing in this class or in UserHelperHistoryDataMap checks that userId matches the
		/// string key under which the record is stored.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = true)]
		public string userId;


		// Methods

		// Inner types

	}

	// SG2.UserHelperHistoryDataMap
	/// <summary cref="UserHelperHistoryData"/>
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserHelperHistoryDataMap : Dictionary<string, UserHelperHistoryData> {
		// Constructors
		public UserHelperHistoryDataMap() : base() {}

		// Properties



		// Methods
		public UserHelperHistoryData this[string index] {
			// Hides the Dictionary indexer. This class does not re-list the dictionary interfaces,
			// so code using a Dictionary or IDictionary reference gets the base indexer, which
			// throws KeyNotFoundException for a missing key.
			get {
				// ContainsKey throws ArgumentNullException for a null key, so this getter does not
				// turn a null key into a null result.
				return ( ContainsKey( index ) ) ? ( base[ index ] ) : ( null );
			}
			set {
				// A null key also throws ArgumentNullException here, and an existing entry under
				// the same key is overwritten.
				base[ index ] = value;
			}
		}
		// Inner types

	}

	// SG2.UserHelperRewardData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserHelperRewardData : global::SG2.ILoggableObject, global::SG2.IUserHelperRewardData {
		// Constructors
		public UserHelperRewardData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint friendHelpCount { get; set; }
		/// <summary>
		/// All seven members are optional uints. A zero value may be omitted on the wire and reads
		/// back as zero, so after a round trip a field that was never set and one set to zero
		/// cannot be told apart.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public uint notFriendHelpCount { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public uint friendPoints { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public uint notFriendPoints { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(5, IsRequired = false)]
		public uint grantPoints { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(6, IsRequired = false)]
		public uint overflowPoints { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(7, IsRequired = false)]
		public uint lastDayLoginAt { get; set; }


		// Methods
		public string ToLogString() {
			// Lists all seven members in declaration order as comma-separated name=value pairs. A
			// fresh record still names each one, for example
			// "friendHelpCount=0,notFriendHelpCount=0,...,lastDayLoginAt=0".
			return string.Format( "friendHelpCount={0},notFriendHelpCount={1},friendPoints={2},notFriendPoints={3},grantPoints={4},overflowPoints={5},lastDayLoginAt={6}",
			                     friendHelpCount,
			                     notFriendHelpCount,
			                     friendPoints,
			                     notFriendPoints,
			                     grantPoints,
			                     overflowPoints,
			                     lastDayLoginAt
			);
		}
		// Inner types

	}

	// SG2.UserHuntScoreData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserHuntScoreData : global::SG2.ILoggableObject, global::SG2.IUserHuntScoreData {
		// Constructors
		public UserHuntScoreData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint points { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public uint trophies { get; set; }


		// Methods
		public string ToLogString() {
			// Produces "points=P,trophies=T". For example, 120 points and 3 trophies give
			// "points=120,trophies=3".
			return string.Format( "points={0},trophies={1}",
			                     points,
			                     trophies
			);
		}
		// Inner types

	}

	// SG2.UserHuntTrophyExchangeHistoryData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserHuntTrophyExchangeHistoryData : global::SG2.ILoggableObject, global::SG2.IUserHuntTrophyExchangeHistoryData {
		// Constructors
		public UserHuntTrophyExchangeHistoryData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint count { get; set; }


		// Methods
		public string ToLogString() {
			// Produces "count=N", and an unset record still prints "count=0".
			return string.Format( "count={0}",
			                     count
			);
		}
		// Inner types

	}

	// SG2.UserHuntTrophyExchangeHistoryDataMap
	/// <summary cref="UserHuntTrophyExchangeHistoryData"/>
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserHuntTrophyExchangeHistoryDataMap : Dictionary<uint, UserHuntTrophyExchangeHistoryData>, global::SG2.ILoggableObject {
		// Constructors
		public UserHuntTrophyExchangeHistoryDataMap() : base() {}

		// Properties



		// Methods
		public UserHuntTrophyExchangeHistoryData this[uint index] {
			// Same null-on-miss indexer as the other maps. A plain Dictionary reference bypasses
			// it and gets KeyNotFoundException instead.
			get {
				return ( ContainsKey( index ) ) ? ( base[ index ] ) : ( null );
			}
			set {
				base[ index ] = value;
			}
		}
		/// <summary>
		/// Renders each pair as &lt;key=KEY,VALUE&gt;, with values formatted by
		/// LoggingUtils.ObjectToString. For example, entries under keys 4 and 9 give
		/// "&lt;key=4,...&gt;,&lt;key=9,...&gt;".
		/// </summary>
		public string ToLogString() {
			var sb = new StringBuilder();
			foreach ( var kv in this ) {
				// The buffer is empty only before the first entry, so each entry after the first
				// gets a leading comma, and an empty map yields an empty string.
				if ( 0 < sb.Length ) { sb.Append( "," ); }
				sb.Append( "<key=" );
				sb.Append( kv.Key );
				sb.Append( "," );
				sb.Append( LoggingUtils.ObjectToString( kv.Value ) );
				sb.Append( ">" );
			}
			return sb.ToString();
		}
		// Inner types

	}

	// SG2.UserInviteRequest
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserInviteRequest : global::SG2.ITokenizedRequest {
		// Constructors
		public UserInviteRequest() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public string inviteId { get; set; }

		/// <summary>
		/// Tags 240 to 247 form the request envelope, laid out the same way in each request type in
		/// this file and kept apart from the message's own tags, which start at 1. This code does
		/// not fix the unit of time.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(240, IsRequired = false)]
		public uint time { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(241, IsRequired = false)]
		public string ctoken { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(242, IsRequired = false)]
		public string stoken { get; set; }
		/// <summary>
		/// In requests, tags 243 and 244 carry platform and client. The response types use the same
		/// two numbers for error and otime, so decoding a request as a response, or the reverse,
		/// misreads those fields.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(243, IsRequired = false)]
		public uint platform { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(244, IsRequired = false)]
		public uint client { get; set; }
		/// <summary>
		/// rtoken is the only 64-bit member of the envelope; all the other numeric envelope members
		/// are 32-bit uints.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(245, IsRequired = false)]
		public ulong rtoken { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(246, IsRequired = false)]
		public uint rcount { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(247, IsRequired = false)]
		public uint otime { get; set; }

		// Methods
		public string ToLogString() {
			// Starts with the envelope rendered by LoggingUtils.RequestToString, then adds this
			// request's own field, giving "ENVELOPE,inviteId=ID". A null inviteId formats as an
			// empty string.
			return string.Format( "{0},inviteId={1}",
			                     LoggingUtils.RequestToString( this ),
			                     inviteId
			);
		}
		// Inner types

	}

	// SG2.UserInviteResponse
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserInviteResponse : global::SG2.ITokenizedResponse {
		// Constructors
		public UserInviteResponse() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public UserServiceMailDataMap serviceMails { get; set; }
		/// <summary>
		/// false is the protobuf default for a bool and may be omitted on the wire. A reader
		/// therefore sees false both when the sender set false and when the field was absent.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public bool isInviteInputAvailable { get; set; }

		/// <summary>
		/// Response envelope: tags 240 to 242 match the request envelope, 243 holds an error string
		/// and 244 holds otime. Responses carry no platform, client, rtoken or rcount.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(240, IsRequired = false)]
		public uint time { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(241, IsRequired = false)]
		public string ctoken { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(242, IsRequired = false)]
		public string stoken { get; set; }
		/// <summary cref="SG2.ErrorCode"/>
		[global::ProtoBuf.ProtoMemberAttribute(243, IsRequired = false)]
		public string error { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(244, IsRequired = false)]
		public uint otime { get; set; }

		// Methods
		public string ToLogString() {
			// Gives "ENVELOPE,serviceMails=<MAILS>,isInviteInputAvailable=VALUE". The map is
			// wrapped in angle brackets, and the bool prints in .NET's capitalised form, True or
			// False.
			return string.Format( "{0},serviceMails=<{1}>,isInviteInputAvailable={2}",
			                     LoggingUtils.ResponseToString( this ),
			                     LoggingUtils.ObjectToString( serviceMails ),
			                     isInviteInputAvailable
			);
		}
		// Inner types

	}

	// SG2.UserNickNameRequest
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserNickNameRequest : global::SG2.ITokenizedRequest {
		// Constructors
		public UserNickNameRequest() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public string nickName { get; set; }

		/// <summary>
		/// Same envelope tags and order as UserInviteRequest. The tag numbers must stay aligned
		/// with the other request types for the layout to remain identical.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(240, IsRequired = false)]
		public uint time { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(241, IsRequired = false)]
		public string ctoken { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(242, IsRequired = false)]
		public string stoken { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(243, IsRequired = false)]
		public uint platform { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(244, IsRequired = false)]
		public uint client { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(245, IsRequired = false)]
		public ulong rtoken { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(246, IsRequired = false)]
		public uint rcount { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(247, IsRequired = false)]
		public uint otime { get; set; }

		// Methods
		public string ToLogString() {
			// Gives "ENVELOPE,nickName=NAME", and a null nickName prints as empty.
			return string.Format( "{0},nickName={1}",
			                     LoggingUtils.RequestToString( this ),
			                     nickName
			);
		}
		// Inner types

	}

	// SG2.UserNickNameResponse
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserNickNameResponse : global::SG2.ITokenizedResponse {
		// Constructors
		public UserNickNameResponse() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public UserProfileData profile { get; set; }

		[global::ProtoBuf.ProtoMemberAttribute(240, IsRequired = false)]
		public uint time { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(241, IsRequired = false)]
		public string ctoken { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(242, IsRequired = false)]
		public string stoken { get; set; }
		/// <summary cref="SG2.ErrorCode"/>
		[global::ProtoBuf.ProtoMemberAttribute(243, IsRequired = false)]
		public string error { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(244, IsRequired = false)]
		public uint otime { get; set; }

		// Methods
		public string ToLogString() {
			// The returned profile is rendered through LoggingUtils.ObjectToString inside angle
			// brackets, after the envelope text.
			return string.Format( "{0},profile=<{1}>",
			                     LoggingUtils.ResponseToString( this ),
			                     LoggingUtils.ObjectToString( profile )
			);
		}
		// Inner types

	}

	// SG2.UserParticipationGacha
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserParticipationGacha {
		// Constructors
		public UserParticipationGacha() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint gachaId { get; set; }
		/// <summary>
		/// This record declares no interfaces and no ToLogString, unlike most records here, so it
		/// has no formatted log string of its own. applied and nextStep are optional and may be
		/// omitted when they are false or zero.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public bool applied { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public uint nextStep { get; set; }


		// Methods

		// Inner types

	}

	// SG2.UserPartyData
	/// <summary cref="string"/>
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserPartyData : List<string>, global::System.Collections.IEnumerable, global::SG2.ILoggableObject, global::System.Collections.Generic.IList<string>, global::System.Collections.Generic.ICollection<string>, global::System.Collections.Generic.IEnumerable<string>, global::SG2.IUserPartyData {
		// Constructors
		public UserPartyData() : base() {}
		/// <summary>
		/// Copies the elements of other into a new list, so later changes to other do not show
		/// here. A null argument throws ArgumentNullException.
		/// </summary>
		public UserPartyData( List<string> other ) : base( other ) {}
		/// <summary>
		/// SIZE is the constant 4. The list itself does not hold to it, and nothing in this class
		/// checks, trims or pads the count against it.
		/// </summary>
		public const uint SIZE = 4;

		// Methods
		public string ToLogString() {
			// Joins the strings with commas and no brackets, so entries "a" and "b" give "a,b".
			// StringBuilder.Append adds nothing for a null string, so a null entry between others
			// shows only as two adjacent commas.
			var sb = new StringBuilder();
			foreach ( var v in this ) {
				if ( 0 < sb.Length ) { sb.Append( "," ); }
				sb.Append( v );
			}
			return sb.ToString();
		}
	}

	// SG2.UserPreRegisterRequest
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserPreRegisterRequest : global::SG2.ITokenizedRequest {
		// Constructors
		public UserPreRegisterRequest() : base() {}

		// Properties

		[global::ProtoBuf.ProtoMemberAttribute(240, IsRequired = false)]
		public uint time { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(241, IsRequired = false)]
		public string ctoken { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		public string stoken { get { return null; } set { } }
		/// <summary>
		/// The stoken property above has no ProtoMember attribute, so tag 242 never appears in this
		/// message. Its getter always returns null and its setter discards the value.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(243, IsRequired = false)]
		public uint platform { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(244, IsRequired = false)]
		public uint client { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(245, IsRequired = false)]
		public ulong rtoken { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(246, IsRequired = false)]
		public uint rcount { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(247, IsRequired = false)]
		public uint otime { get; set; }


		// Methods
		public string ToLogString() {
			// This request has no fields of its own, so only the envelope is logged.
			return LoggingUtils.RequestToString( this );
		}
		// Inner types

	}

	// SG2.UserPreRegisterResponse
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserPreRegisterResponse : global::SG2.ITokenizedResponse {
		// Constructors
		public UserPreRegisterResponse() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public string authToken { get; set; }

		[global::ProtoBuf.ProtoMemberAttribute(240, IsRequired = false)]
		public uint time { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(241, IsRequired = false)]
		public string ctoken { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(242, IsRequired = false)]
		public string stoken { get; set; }
		/// <summary cref="SG2.ErrorCode"/>
		[global::ProtoBuf.ProtoMemberAttribute(243, IsRequired = false)]
		public string error { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(244, IsRequired = false)]
		public uint otime { get; set; }

		// Methods
		public string ToLogString() {
			// Gives "ENVELOPE,authToken=TOKEN", and the token value appears in the log string
			// exactly as stored.
			return string.Format( "{0},authToken={1}",
			                     LoggingUtils.ResponseToString( this ),
			                     authToken
			);
		}
		// Inner types

	}

	// SG2.UserProfileData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserProfileData : global::SG2.ILoggableObject, global::SG2.IUserProfileData {
		// Constructors
		public UserProfileData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint status { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public string nickName { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public uint rank { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public uint experiencePoints { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(5, IsRequired = false)]
		public uint maxCharacters { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(6, IsRequired = false)]
		public uint lastAccessAt { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(7, IsRequired = false)]
		public string dekaId { get; set; }


		// Methods
		public string ToLogString() {
			// Prints all seven members in declaration order. A null nickName or dekaId prints as
			// empty text between its "=" and the next comma.
			return string.Format( "status={0},nickName={1},rank={2},experiencePoints={3},maxCharacters={4},lastAccessAt={5},dekaId={6}",
			                     status,
			                     nickName,
			                     rank,
			                     experiencePoints,
			                     maxCharacters,
			                     lastAccessAt,
			                     dekaId
			);
		}
		// Inner types

	}

	// SG2.UserPublicLeaderData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserPublicLeaderData : global::SG2.ILoggableObject, global::SG2.IUserPublicLeaderData {
		// Constructors
		public UserPublicLeaderData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint characterId { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public uint level { get; set; }
		/// <summary>
		/// This class uses tags 1, 2 and 4 and leaves 3 out. Any new member needs a number not
		/// already used in this contract.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public uint skillLevel { get; set; }


		// Methods
		public string ToLogString() {
			// Gives "characterId=C,level=L,skillLevel=S". For example, character 12 at level 40
			// with skill level 2 gives "characterId=12,level=40,skillLevel=2".
			return string.Format( "characterId={0},level={1},skillLevel={2}",
			                     characterId,
			                     level,
			                     skillLevel
			);
		}
		// Inner types

	}

	// SG2.UserPublicProfileData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserPublicProfileData : global::SG2.ILoggableObject, global::SG2.IUserPublicProfileData {
		// Constructors
		public UserPublicProfileData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public string nickName { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public uint rank { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public uint experiencePoints { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public uint lastAccessAt { get; set; }
		/// <summary>
		/// leader uses tag 20, leaving 5 to 19 unused in this contract. It is written as a nested
		/// message and stays null when absent from the data.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(20, IsRequired = false)]
		public UserPublicLeaderData leader { get; set; }

		/// <summary>
		/// Computed from other members and carrying no ProtoMember attribute, so it is never
		/// serialized.
		/// </summary>
		public bool IsValid {
			// True only when nickName has at least one character and leader is set. For example,
			// "" with a leader gives false, and any name with a null leader also gives false.
			// rank, experiencePoints and lastAccessAt play no part.
			get { return !string.IsNullOrEmpty( nickName ) && null != leader; }
		}

		// Methods
		public string ToLogString() {
			// The nested leader goes through LoggingUtils.ObjectToString inside angle brackets, so
			// its own fields appear between "<" and ">".
			return string.Format( "nickName={0},rank={1},experiencePoints={2},lastAccessAt={3},leader=<{4}>",
			                     nickName,
			                     rank,
			                     experiencePoints,
			                     lastAccessAt,
			                     LoggingUtils.ObjectToString( leader )
			);
		}
		// Inner types

	}

	// SG2.UserPublicProfileDataMap
	/// <summary cref="UserPublicProfileData"/>
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserPublicProfileDataMap : Dictionary<string, UserPublicProfileData>, global::System.Collections.IEnumerable, global::SG2.ILoggableObject, global::SG2.IUserPublicProfileDataMap, global::System.Collections.Generic.IDictionary<string, UserPublicProfileData>, global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, UserPublicProfileData>>, global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, UserPublicProfileData>> {
		// Constructors
		public UserPublicProfileDataMap() : base() {}

		// Properties



		// Methods
		public UserPublicProfileData this[string key] {
			// Null-on-miss indexer keyed by string. A null key makes ContainsKey throw
			// ArgumentNullException rather than returning null.
			get {
				return ( ContainsKey( key ) ) ? ( base[ key ] ) : ( null );
			}
			set {
				base[ key ] = value;
			}
		}
		/// <summary>
		/// Logs only the entry count, for example "count=3" for three profiles, and none of their
		/// contents, so the string length does not grow with the map.
		/// </summary>
		public string ToLogString() {
			return string.Format( "count={0}", Count );
		}
		// Inner types

	}

	// SG2.UserPurchaseData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserPurchaseData : global::SG2.IUserPurchaseData {
		/// <summary>
		/// Values run from 1 to 5, with no member for 0. The state property below is a uint, so
		/// comparing it with these members needs an explicit cast, and a record whose state was
		/// never set reads 0, which matches no member.
		/// </summary>
		public enum State : int {
			CreateTransaction = 1,
			CreateReceiptData = 2,
			Process = 3,
			CleanUp = 4,
			RecoverCreateTransaction = 5,
		}

		// Constructors
		public UserPurchaseData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public global::SG2.PurchaseData purchaseData { get; set; }
		/// <summary>
		/// The string identifiers are optional and stay null until assigned or decoded.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public string userId { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public string productId { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public string transactionId { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(5, IsRequired = false)]
		public string creditId { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(6, IsRequired = false)]
		public string provisionId { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(7, IsRequired = false)]
		public uint state { get; set; }


		// Methods

		// Inner types

	}

	// SG2.UserPurchaseDataList
	/// <summary cref="UserPurchaseData"/>
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserPurchaseDataList : List<UserPurchaseData>, global::System.Collections.IEnumerable, global::SG2.IUserPurchaseDataList, global::System.Collections.Generic.IList<UserPurchaseData>, global::System.Collections.Generic.ICollection<UserPurchaseData>, global::System.Collections.Generic.IEnumerable<UserPurchaseData> {
		// Constructors
		public UserPurchaseDataList() : base() {}
		/// <summary>
		/// Copies element references into a new list. The list is separate from other, but each
		/// UserPurchaseData object is shared with it.
		/// </summary>
		public UserPurchaseDataList( List<UserPurchaseData> other ) : base( other ) {}

		// Methods

		// Inner types

	}

	// SG2.UserPurchaseDataMap
	/// <summary cref="UserPurchaseDataList"/>
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserPurchaseDataMap : Dictionary<string, UserPurchaseDataList> {
		// Constructors
		public UserPurchaseDataMap() : base() {}
		/// <summary>
		/// Copies the key and list pairs, but each UserPurchaseDataList object is shared with the
		/// source dictionary. Adding a purchase to a list through one map therefore shows in the
		/// other.
		/// </summary>
		public UserPurchaseDataMap( Dictionary<string, UserPurchaseDataList> other ) : base( other ) {}

		// Properties



		// Methods
		public UserPurchaseDataList this[string key] {
			// A missing key yields null rather than an empty list, so a caller must check or
			// create the list before adding to it.
			get {
				return ( ContainsKey( key ) ) ? ( base[ key ] ) : ( null );
			}
			set {
				base[ key ] = value;
			}
		}
		// Inner types

	}

	// SG2.UserQuestAlliesData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestAlliesData {
		// Constructors
		public UserQuestAlliesData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public UserQuestAlliesStateData alliesStateData;
		/// <summary>
		/// Like the other list fields in these quest records, alliesBuff is not created by the
		/// constructor and stays null until assigned or filled by deserialization.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public List<UserQuestBuffState> alliesBuff;


		// Methods

		// Inner types

	}

	// SG2.UserQuestAlliesStateData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestAlliesStateData {
		// Constructors
		public UserQuestAlliesStateData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint hitPoints;
		/// <summary>
		/// The hit-point members are uints, so they cannot go below zero. Nothing in this class
		/// keeps hitPoints at or under maxHitPoints.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public uint maxHitPoints;
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public uint recoveryPoints;
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public uint turnAtStartHitPoints;
		[global::ProtoBuf.ProtoMemberAttribute(5, IsRequired = false)]
		public uint countZeroHitPointRecovery;
		/// <summary>
		/// The four damage-reduction members are 32-bit floats, and this class does not constrain
		/// their range.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(6, IsRequired = false)]
		public float damageReductionSword;
		[global::ProtoBuf.ProtoMemberAttribute(7, IsRequired = false)]
		public float damageReductionGun;
		[global::ProtoBuf.ProtoMemberAttribute(8, IsRequired = false)]
		public float damageReductionBit;
		[global::ProtoBuf.ProtoMemberAttribute(9, IsRequired = false)]
		public float damageReductionShield;


		// Methods

		// Inner types

	}

	// SG2.UserQuestAllyData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestAllyData {
		// Constructors
		public UserQuestAllyData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public SerializedVector2 position;
		/// <summary>
		/// position is a nested SerializedVector2 message. Like the other members it is a public
		/// field, and it stays null until set.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public UserQuestAllyStateData allyStateData;
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public List<UserQuestBuffState> allyBuff;


		// Methods

		// Inner types

	}

	// SG2.UserQuestAllyStateData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestAllyStateData {
		// Constructors
		public UserQuestAllyStateData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint boostHitPoints;
		/// <summary>
		/// Four uint members with no checks or limits applied in this class.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public uint boostAttackPoints;
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public uint boostRecoveryPoints;
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public uint skillTurns;


		// Methods

		// Inner types

	}

	// SG2.UserQuestBuffState
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestBuffState {
		// Constructors
		public UserQuestBuffState() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint skillType;
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public CombineSkillData combineSkill;
		/// <summary>
		/// turnLeft, validCount and intValue are signed ints, unlike most counters in this file, so
		/// they can hold negative values. Protobuf encodes a negative int32 as a ten-byte varint.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public int turnLeft;
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public int validCount;
		[global::ProtoBuf.ProtoMemberAttribute(5, IsRequired = false)]
		public int intValue;


		// Methods

		// Inner types

	}

	// SG2.UserQuestContinueRequest
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestContinueRequest : global::SG2.ITokenizedRequest {
		// Constructors
		public UserQuestContinueRequest() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint dungeonEventId { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public uint questId { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public uint submitToken { get; set; }
		/// <summary>
		/// useTickets left false may be omitted on the wire and decodes as false.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public bool useTickets { get; set; }

		/// <summary>
		/// Request envelope with the same tags and order as the other request types in this file.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(240, IsRequired = false)]
		public uint time { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(241, IsRequired = false)]
		public string ctoken { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(242, IsRequired = false)]
		public string stoken { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(243, IsRequired = false)]
		public uint platform { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(244, IsRequired = false)]
		public uint client { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(245, IsRequired = false)]
		public ulong rtoken { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(246, IsRequired = false)]
		public uint rcount { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(247, IsRequired = false)]
		public uint otime { get; set; }

		// Methods
		public string ToLogString() {
			// Gives "ENVELOPE,dungeonEventId=D,questId=Q,submitToken=S,useTickets=True" or
			// "...=False". For example, event 5 and quest 2 appear as
			// "dungeonEventId=5,questId=2".
			return string.Format( "{0},dungeonEventId={1},questId={2},submitToken={3},useTickets={4}",
			                     LoggingUtils.RequestToString( this ),
			                     dungeonEventId,
			                     questId,
			                     submitToken,
			                     useTickets
			);
		}
		// Inner types

	}

	// SG2.UserQuestContinueResponse
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestContinueResponse : global::SG2.ITokenizedResponse {
		// Constructors
		public UserQuestContinueResponse() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public UserStoneData stones { get; set; }
		/// <summary>
		/// stones, tickets and dekaCoins are nested messages and each stays null when the response
		/// omits it.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public UserTicketData tickets { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public UserDekaCoinData dekaCoins { get; set; }

		[global::ProtoBuf.ProtoMemberAttribute(240, IsRequired = false)]
		public uint time { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(241, IsRequired = false)]
		public string ctoken { get; set; }
		/// <see cref="SG2.UserSecurity"/>
		[global::ProtoBuf.ProtoMemberAttribute(242, IsRequired = false)]
		public string stoken { get; set; }
		/// <summary cref="SG2.ErrorCode"/>
		[global::ProtoBuf.ProtoMemberAttribute(243, IsRequired = false)]
		public string error { get; set; }
		[global::ProtoBuf.ProtoMemberAttribute(244, IsRequired = false)]
		public uint otime { get; set; }

		// Methods
		public string ToLogString() {
			// Logs only the envelope. stones, tickets and dekaCoins are left out of the string
			// even when set.
			return LoggingUtils.ResponseToString( this );
		}
		// Inner types

	}

	// SG2.UserQuestEnemiesData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestEnemiesData {
		// Constructors
		public UserQuestEnemiesData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public List<UserQuestBuffState> enemiesBuff;


		// Methods

		// Inner types

	}

	// SG2.UserQuestEnemyData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestEnemyData {
		// Constructors
		public UserQuestEnemyData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public bool isAlive;
		/// <summary>
		/// position is a nested SerializedVector2 message; isAlive, above it, decodes as false when
		/// absent.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false)]
		public SerializedVector2 position;
		[global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false)]
		public UserQuestEnemyStateData enemyStateData;
		/// <summary>
		/// enemyBuff and enemySkillBuffs are lists that the constructor leaves null until they are
		/// assigned or decoded.
		/// </summary>
		[global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false)]
		public List<UserQuestBuffState> enemyBuff;
		[global::ProtoBuf.ProtoMemberAttribute(5, IsRequired = false)]
		public UserBattleEnemyData userBattleEnemyData;
		[global::ProtoBuf.ProtoMemberAttribute(6, IsRequired = false)]
		public UserQuestEnemySkillStateDataMap enemySkillStates;
		[global::ProtoBuf.ProtoMemberAttribute(7, IsRequired = false)]
		public List<UserQuestSkillBuffData> enemySkillBuffs;


		// Methods

		// Inner types

	}

	// SG2.UserQuestEnemySkillSkillEffectReductionDataMap
	/// <summary cref="uint"/>
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestEnemySkillSkillEffectReductionDataMap : Dictionary<uint, uint>, global::System.Collections.IEnumerable, global::SG2.IUserQuestEnemySkillSkillEffectReductionDataMap, global::System.Collections.Generic.IDictionary<uint, uint>, global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<uint, uint>>, global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<uint, uint>> {
		// Constructors
		public UserQuestEnemySkillSkillEffectReductionDataMap() : base() {}

		// Properties



		// Methods
		public uint this[uint index] {
			// Returns 0 for a missing key, so a stored 0 and an absent key read the same. A plain
			// Dictionary<uint, uint> reference bypasses this indexer and throws
			// KeyNotFoundException for a missing key instead.
			get {
				return ( ContainsKey( index ) ) ? ( base[ index ] ) : ( 0 );
			}
			set {
				// Adds the key or overwrites its existing count; it does not add to the stored
				// value.
				base[ index ] = value;
			}
		}
		// Inner types

	}

	// SG2.UserQuestEnemySkillStateData
	[global::ProtoBuf.ProtoContractAttribute()]
	public sealed class UserQuestEnemySkillStateData {
		// Constructors
		public UserQuestEnemySkillStateData() : base() {}

		// Properties
		[global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false)]
		public uint useSkillCount;


		// Methods

		// Inner types

	}

}
