// Stand-in for the Unity engine: Social. No sign-in service is reachable: calls are logged and answered "not done".
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public void Authenticate(Action<bool> callback)
			{
				Debug.Log("Social.localUser.Authenticate: no sign-in service");
				if (callback != null) callback(false);
			}
		}

		static readonly ILocalUser user = new LocalUser();

		public static ILocalUser localUser { get { return user; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("Social.ReportProgress " + achievementID + " " + progress);
			if (callback != null) callback(false);
		}
	}
}
