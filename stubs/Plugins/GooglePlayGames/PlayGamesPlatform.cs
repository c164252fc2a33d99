// Stand-in for the Google Play Games plug-in: activating the platform is accepted and logged.
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static void Activate() { Debug.Log("GooglePlayGames: activated"); }
	}
}
