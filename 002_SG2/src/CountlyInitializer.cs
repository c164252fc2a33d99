using UnityEngine;

public class CountlyInitializer : MonoBehaviour {

	// Use this for initialization
	void Awake () {
        // A placeholder key; it has to be replaced with the real application key.
        string countlyKey = "YOUR_COUNTLY_APP_KEY";

        CountlyManager.Init(countlyKey);
	}
}
