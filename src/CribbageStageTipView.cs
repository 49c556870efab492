/*
 * Shows hint overlays for the discarding, card-playing and counting stages of cribbage, each at
 * most once per instance. showState hides all three, then starts a delayed coroutine for the stage
 * unless its hint was already started. While the delay runs, showCanCancel is true and hide simply
 * stops everything; once the hint appears, hide fades the active parent out instead. The discard
 * hint moves a hand pointer across pointerPositions, tapping at each. The play and count hints
 * alternate two text groups in loops while tapping a pointer.
 */
using UnityEngine;
using System.Collections;

using Sirenix.OdinInspector;
using UnityEngine.UI;

public class CribbageStageTipView : MonoBehaviour {

	public static CribbageStageTipView instance;

	[FoldoutGroup("Discard")] public GameObject parentDiscard;
	[FoldoutGroup("Discard")] public GameObject discardTextParent;
	[FoldoutGroup("Discard")] public GameObject discardHandParent;
	
	[FoldoutGroup("Discard")] public Transform pointerMover;
	[FoldoutGroup("Discard")] public Transform pointerSpinner;
	[FoldoutGroup("Discard")] public Transform[] pointerPositions;
	
	[FoldoutGroup("Discard")] public Image pointerPressed;
	[FoldoutGroup("Discard")] public Image pointer;
	[FoldoutGroup("Discard")] public float discardShowTime = 2f;

	[FoldoutGroup("Play")] public GameObject parentPlay;
	[FoldoutGroup("Play")] public GameObject playTextParent1;
	[FoldoutGroup("Play")] public GameObject playTextParent2;
	[FoldoutGroup("Play")] public Transform playPointerSpinner;
	[FoldoutGroup("Play")] public Image playPointerPressed;
	[FoldoutGroup("Play")] public Image playPointer;
	
	[FoldoutGroup("Count")] public GameObject parentCount;
	[FoldoutGroup("Count")] public GameObject countTextParent1;
	[FoldoutGroup("Count")] public GameObject countTextParent2;
	
	[Title("Play & Count")]
	[FoldoutGroup("Anims")] public float textFadeInTime = 0.4f;
	[FoldoutGroup("Anims")] public float textFadeOutTime = 0.2f;
	[FoldoutGroup("Anims")] public float textShowTime = 1f;
	[FoldoutGroup("Anims")] public float textLoopTime = 1f;
	[FoldoutGroup("Anims")] public int textLoops = 5;
	
	/// <summary>
	/// Delay before any hint appears, picked in Awake from showDelayFirst or showDelayLater.
	/// </summary>
	private float showDelay = 5f;
	[FoldoutGroup("Anims")] public float showDelayLater = 5f;
	[FoldoutGroup("Anims")] public float showDelayFirst = 3f;

	[Title("Hand Movement")]
	[FoldoutGroup("Anims")] public float handTapTime = 0.4f;
	[FoldoutGroup("Anims")] public Vector3 handRotateStart = new Vector3(0f, 0f, 20f);
	[FoldoutGroup("Anims")] public Anims.Modes handRotateMode = Anims.Modes.EaseOut;
	[FoldoutGroup("Anims")] public float tapHoldDelay = 0.5f;
	[FoldoutGroup("Anims")] public float handMoveTime = 0.5f;
	
	/// <summary>
	/// -1 means no hint showing, 1 discard, 2 play, 3 count; hide uses it to pick which parent to
	/// fade.
	/// </summary>
	private int activeState = -1;

	private bool showCanceled;
	/// <summary>
	/// True from showState until a hint becomes visible; it decides whether hide stops quietly or
	/// fades out.
	/// </summary>
	private bool showCanCancel;
	/// <summary>
	/// Set when a hint coroutine starts, not when it appears, so a hint cancelled during its delay
	/// is not offered again by this instance.
	/// </summary>
	private bool stateSeenDiscard;
	private bool stateSeenPlay;
	private bool stateSeenCount;

	void Awake () {
		parentDiscard.Deactivate();
		parentPlay.Deactivate();
		parentCount.Deactivate();
		
		// With the key unset it is stored as 1 and the shorter first delay is used; on later wakes
		// the longer delay applies.
		if(PlayerPrefs.GetInt("CRIBBAGE_TipsSeen", 0) <= 0) {
			PlayerPrefs.SetInt("CRIBBAGE_TipsSeen", 1);
			showDelay = showDelayFirst;
		}
		else {
			showDelay = showDelayLater;
		}
	}
	
	public void hide() {

		if(showCanCancel) {
			activeState = -1;
			// Stops every coroutine on this component, including any pending delayed hint.
			StopAllCoroutines();
			return;
		}

		GameObject grabber = null;

		switch(activeState) {
		case 1:
			grabber = parentDiscard;
			break;
		case 2:
			grabber = parentPlay;
			break;
		case 3:
			grabber = parentCount;
			break;
		// Nothing visible, so there is nothing to fade.
		default:
			return;
		}

		StartCoroutine( Anims.fadeOut(grabber, delegate {
			
			parentDiscard.Deactivate();
			parentPlay.Deactivate();
			parentCount.Deactivate();
			
			// After the fade, stopping all coroutines also ends the hint loop that is still
			// running.
			StopAllCoroutines();
		}) );
	}

	public void showState(CribbageGameController.State newState) {

		parentDiscard.Deactivate();
		parentPlay.Deactivate();
		parentCount.Deactivate();
		
		showCanceled = false;
		showCanCancel = true;

		switch(newState) {
		// Hand and crib counting share one hint, as do both playing states; any other state only
		// hides the parents.
		case CribbageGameController.State.CountingHand:
		case CribbageGameController.State.CountingCrib:
			if(!stateSeenCount)
				StartCoroutine( showCount() );
			break;

		case CribbageGameController.State.DiscardingCrib:
			if(!stateSeenDiscard)
				StartCoroutine( showDiscard() );
			break;
		case CribbageGameController.State.PlayingCardsPlayer:
		case CribbageGameController.State.PlayingCardsCPU:
			if(!stateSeenPlay)
				StartCoroutine( showPlay() );
			break;
		}
	}
	
	IEnumerator showDiscard() {
		
		stateSeenDiscard = true;
		activeState = 1;

		yield return new WaitForSeconds(showDelay);
		
		if(showCanceled) yield break;
		showCanCancel = false;
		
		parentDiscard.Activate();

		Tools.Hide(pointer);
		Tools.Hide(pointerPressed);
		
		yield return Anims.fadeIn(parentDiscard, 0.3f);

		// Five passes of the hand animation, each followed by a one-second pause.
		for(int i = 0; i < 5; i++) {
			yield return animateHand();
			yield return new WaitForSeconds(1f);
		}

		yield return Anims.fadeOut(parentDiscard, 0.3f);

		parentDiscard.Deactivate();
		activeState = -1;
	}
	
	IEnumerator animateHand() {
		
		pointerMover.position = pointerPositions[0].position;
		pointerSpinner.eulerAngles = handRotateStart;
		
		StartCoroutine( Anims.fadeIn(pointer, 0.3f) );

		Vector3 pos = pointerMover.position;

		// The first move goes from position 0 to itself, so it only spends handMoveTime; pos then
		// tracks the last point so each move starts where the previous one ended.
		for(int i = 0; i < pointerPositions.Length; i++) {
			yield return Anims.move(pointerMover, pos, pointerPositions[i].position, handMoveTime);
			
			pos = pointerPositions[i].position;

			yield return animateTap(true);
			yield return animateTap(false);
		}

		yield return Anims.fadeOut(pointer, 0.3f);
	}

	IEnumerator animateTap(bool tapDown) {
		if(tapDown) {
			// The rotation is not awaited; the tap-down step lasts tapHoldDelay while the pressed
			// image fades in with a delay of three quarters of handTapTime.
			StartCoroutine( Anims.rotate(pointerSpinner, handRotateStart, Vector3.zero, handTapTime, 0f, handRotateMode) );
			StartCoroutine( Anims.fadeIn(pointerPressed, 0.2f, handTapTime * .75f) );
			yield return new WaitForSeconds(tapHoldDelay);
		}
		else {
			// Tap-up reverses the rotation and waits only half of handTapTime.
			StartCoroutine( Anims.rotate(pointerSpinner, Vector3.zero, handRotateStart, handTapTime, 0f, handRotateMode) );
			StartCoroutine( Anims.fadeOut(pointerPressed, 0.2f) );
			yield return new WaitForSeconds(handTapTime * .5f);
		}
	}

	IEnumerator showPlay() {
	
		stateSeenPlay = true;
		activeState = 2;

		yield return new WaitForSeconds(showDelay);

		if(showCanceled) yield break;
		showCanCancel = false;
		
		Tools.Hide(playPointer);
		Tools.Hide(playPointerPressed);
		
		yield return showText(parentPlay, playTextParent1, playTextParent2);
	}

	IEnumerator showCount() {
	
		stateSeenCount = true;
		activeState = 3;

		yield return new WaitForSeconds(showDelay);

		if(showCanceled) yield break;
		showCanCancel = false;
		
		yield return showText(parentCount, countTextParent1, countTextParent2);
	}
	
	IEnumerator showText(GameObject parent, GameObject tp1, GameObject tp2) {
	
		parent.Activate();
		tp1.Activate();
		tp2.Activate();
		
		// Both text groups start transparent, so the parent fade shows only the empty frame.
		tp1.setAlpha(0f);
		tp2.setAlpha(0f);
		
		WaitForSeconds showWait = new WaitForSeconds(textShowTime);
		WaitForSeconds loopWait = new WaitForSeconds(textLoopTime);

		yield return Anims.fadeIn(parent, 0.3f);
		
		// With the defaults each pass lasts about 0.4 + 1 + 0.4 + 1 + 1 = 3.8 s, and the next
		// text's fade-in overlaps the previous text's fade-out.
		for(int i = 0; i < textLoops; i++) {
			yield return Anims.fadeIn(tp1, textFadeInTime);
			// A new tap cycle starts each pass; with the defaults one cycle takes about 5 × (0.5 +
			// 0.2 + 0.5) = 6 s, so cycles overlap.
			StartCoroutine( animatePlayTaps() );
			yield return showWait;
			StartCoroutine( Anims.fadeOut(tp1, textFadeOutTime) );
			
			yield return Anims.fadeIn(tp2, textFadeInTime);
			yield return showWait;
			StartCoroutine( Anims.fadeOut(tp2, textFadeOutTime) );

			yield return loopWait;
		}
		
		yield return Anims.fadeOut(parent, 0.3f);
		
		parent.Deactivate();
		tp1.Deactivate();
		tp2.Deactivate();

		activeState = -1;
	}
	
	IEnumerator animatePlayTaps() {
		
		Tools.Hide(playPointerPressed);
		StartCoroutine( Anims.fadeIn(playPointer, 0.3f) );
		
		for(int i = 0; i < 5; i++) {
			yield return animatePlayTap(true);
			yield return animatePlayTap(false);
			yield return new WaitForSeconds(handMoveTime);
		}

		StartCoroutine( Anims.fadeOut(playPointer, 0.3f) );
	}

	/// <summary>
	/// Same tap timing as animateTap, applied to the play pointer.
	/// </summary>
	IEnumerator animatePlayTap(bool tapDown) {
		if(tapDown) {
			StartCoroutine( Anims.rotate(playPointerSpinner, handRotateStart, Vector3.zero, handTapTime, 0f, handRotateMode) );
			StartCoroutine( Anims.fadeIn(playPointerPressed, 0.2f, handTapTime * .75f) );
			yield return new WaitForSeconds(tapHoldDelay);
		}
		else {
			StartCoroutine( Anims.rotate(playPointerSpinner, Vector3.zero, handRotateStart, handTapTime, 0f, handRotateMode) );
			StartCoroutine( Anims.fadeOut(playPointerPressed, 0.2f) );
			yield return new WaitForSeconds(handTapTime * .5f);
		}
	}
}
