/*
 * Paces interstitial ads using two counters: game starts since the last shown ad, and the level
 * time when that ad was shown. Callers combine trackGameStart and shouldShowInterstitial to
 * decide, then call showInterstitial with a delegate. The listener methods keep adVisible in step
 * and forward shown, hidden or failed events to that delegate.
 */
using UnityEngine;

public interface IAdDisplayDelegate {
	void adFailed();
	void adShown();
	void adHidden();
}

public class Ads {
	public static bool adsEnabled = true;									// set to false to disable forever.						REQUIRED!

	private float lastInterstitialTime;
	float minInterstitialTime = 30f;

	int gamesStarted;
	int gamesUntilInterstitial = 3;

	static Ads instance;
	public static Ads Instance => instance ?? (instance = new Ads());

	public bool adsReady = false;
	public bool adVisible = false;

	public IAdDisplayDelegate adDelegate;

	Ads() {
		init ();
	}

	void init() {
		if (!adsEnabled)
			return;
		adsReady = true;
	}

	public void reset() {
		lastInterstitialTime = 0;
	}

	/// <summary>
	/// Counts every call; gamesStarted is reset only when an ad is shown. With
	/// gamesUntilInterstitial at 3, the first three calls return false and the fourth returns true.
	/// </summary>
	public bool trackGameStart() {
		gamesStarted++;
		return gamesStarted > gamesUntilInterstitial;
	}

	void listenerEventShown() {
		// if it actually shows, set timer
		lastInterstitialTime = Time.timeSinceLevelLoad;
		gamesStarted = 0;

		adVisible = true;
		if (adDelegate != null)
			adDelegate.adShown ();
	}

	void listenerEventHide() {
		adVisible = false;
		if (adDelegate != null)
			adDelegate.adHidden();
	}

	void listenerEventClick() {
	}

	void listenerEventFailed() {
		adVisible = false;
		if (adDelegate != null)
			adDelegate.adFailed();
	}

	void listenerEventAvailable() {
	}

	void listenerEventFetchFailed() {
	}

	void listenerEventAudioStarting() {
	}

	void listenerEventAudioFinished() {
	}

	/// <summary>
	/// Stores the delegate, then reports failure straight away, which clears adVisible and calls
	/// adFailed; nothing is displayed.
	/// </summary>
	public void showInterstitial(IAdDisplayDelegate del) {
		adDelegate = del;
		listenerEventFailed();
	}

	public bool shouldShowInterstitial() {
		if (AppModel.SkillzEnabled)
			return false;

		// Time.timeSinceLevelLoad restarts at each level load, so a stored time from an earlier
		// level can be in the future; it is reset to 0 so the next check can pass.
		if (lastInterstitialTime > Time.timeSinceLevelLoad) {	// oops. seems I was abusing the interstitials.
			lastInterstitialTime = 0;
		}
		// With minInterstitialTime at 30, an ad shown at 10s allows the next one only once more
		// than 40s have passed.
		if (Time.timeSinceLevelLoad > lastInterstitialTime + minInterstitialTime) {
			return true;
		}
		return false;
	}

	public void showTest () {
		showInterstitial (null);
	}

	public void showBanner(IAdDisplayDelegate del) {
	}

	public void releaseBanner() {
	}

	public float getBannerOffset() {
		return 0;
	}

	public bool isBannerActive() {
		return false;
	}
}
