using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;

public class Achievements {

	static Achievements instance;
	public static Achievements Instance => instance ?? (instance = new Achievements());
	
	public void checkAuthentication() {
		#if UNITY_IOS
		if (!GameCenterPlatform.localUserAuthenticated) {
			UnityEngine.SocialPlatforms.Social.localUser.Authenticate(processAuthentication);
		}
		#endif
	}

	void processAuthentication (bool success) {
	}

	bool increment(string label, int steps = 1) {
		return false;
	}

	bool reportProgress(string label, float pct = 100f)
	{
		return false;
	}

	public void recordScore(int score, int rounds) {
	}
}
