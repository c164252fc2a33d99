using System;
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master asset data.
	[ProtoContract]
	public sealed class MasterAssetData : ILoggableObject, IMasterAssetData {
		// Constructor.
		public MasterAssetData() {
		}

		// Params, 1~
		// Version.
		[ProtoMember(1, IsRequired = false)]
		public string version { get; set; }
		// Urls.
		[ProtoMember(2, IsRequired = false)]
		public MasterAssetUrlData urls { get; set; }
		// Files.
		[ProtoMember(3, IsRequired = false)]
		public MasterAssetFileDataMap files { get; set; }

		// Params, 32000~
		// Update times.
		[ProtoMember(32000, IsRequired = false)]
		public Dictionary<string, uint> updateTimes { get; set; }

		// Public.
		public bool IsValid {
			// Usable only when a version, at least one URL and at least one file are all present;
			// any null or empty part makes it invalid.
			get {
				return !string.IsNullOrEmpty(version) &&
					(urls != null && urls.Count > 0) &&
					(files != null && files.Count > 0);
			}
		}

		// Logging.
		public string ToLogString() {
			return string.Format("version={0}",
				version
			);
		}

		// Get the update time of a value.
		public uint GetValueUpdateTime(string name) {
			// A missing dictionary or name counts as never updated and gives 0, so the age becomes
			// the full value of now.
			if (updateTimes == null || !updateTimes.ContainsKey(name)) {
				return 0;
			}
			return updateTimes[name];
		}

		// Set the update time of a value.
		public void SetValueUpdateTime(string name, uint val) {
			// Initialize.
			if (updateTimes == null) {
				// Created on first write because deserialized data may carry no update times.
				updateTimes = new Dictionary<string, uint>(16);
			}
			updateTimes[name] = val;
		}

		// Get the seconds since the last update of a value.
		public uint GetSecondsSinceLastUpdate(string name, uint now) {
			uint val = GetValueUpdateTime(name);
			// A stored time later than now would wrap around on subtraction, so it is reported as
			// the largest age instead.
			if (val > now) {
				return uint.MaxValue; // Ensure out this range
			}
			// For example, now 1000 and stored 940 gives 60 seconds.
			return now - val;
		}

		// Check whether a value was updated within the given seconds.
		public bool IsValueUpToDate(string name, uint secs, uint now) {
			// The comparison is strict: with secs 60, an age of exactly 60 is out of date, and
			// secs 0 is never up to date.
			return GetSecondsSinceLastUpdate(name, now) < secs;
		}
	}
}
