/*
 * Holds the sound, notification and deck preference members as a protobuf message, and offers a
 * copy constructor that assigns all three from another instance.
 */
using ProtoBuf;

namespace SG2 {
	// General prefab data.
	[ProtoContract]
	public sealed class GeneralPrefData : IGeneralPrefData {
		// Constructor.
		public GeneralPrefData() {
		}
		// Copy constructor.
		public GeneralPrefData(GeneralPrefData other) {
			// A null source leaves every member at its default, the same result as the
			// parameterless constructor.
			if (other == null) {
				return;
			}

			// Copy thr values.
			this.sound = other.sound;
			this.notification = other.notification;
			this.userDeck = other.userDeck;
		}

		// Params, 1~
		// Sound.
		[ProtoMember(1, IsRequired = false)]
		public SoundPrefData sound { get; set; }
		// Notification.
		[ProtoMember(2, IsRequired = false)]
		public NotificationPrefData notification { get; set; }
		// UserDeck.
		[ProtoMember(3, IsRequired = false)]
		public UserDeckPrefData userDeck { get; set; }
	}
}
