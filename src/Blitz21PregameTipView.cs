/*
 * Plays a repeating tutorial on screen: a pointer hand taps, slides across four horizontal stops
 * and taps at each, while a tap hint and then a score hint fade in and out. show activates the
 * object and starts beginAnim. beginAnim waits animStartDelay, then runs tipRepeats rounds. Each
 * round resets the stage, starts the hand sequence without waiting for it, and waits on the text
 * sequence, so the text timing sets how long a round lasts. After the last round, hide stops the
 * coroutines and deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Blitz21PregameTipView : MonoBehaviour
{
	public static Blitz21PregameTipView instance;

	public int tipRepeats = 5;

	public Text tapText;
	public Text scoreText;
	public Transform pointerMover;
	public Transform pointerSpinner;
	public Transform pointerPos1;
	public Transform pointerPos2;
	public Transform pointerPos3;
	public Transform pointerPos4;
	public Image pointerPressed;
	public Image pointer;
	public float animStartDelay = 2;
	public float handTapTime = 0.4f;
	public Vector3 handRotateStart = new Vector3(0, 0, 20);
	public Anims.Modes handRotateMode = Anims.Modes.EaseOut;
	public float tapHoldDelay = 0.5f;
	public float handMoveTime = 0.5f;
	public float fadeTime = 0.5f;
	public float tapTextShowDelay = 3;
	public float scoreTextShowDelay = 4;

	void Awake()
	{
		instance = this;
		// Starts deactivated, so nothing shows until show is called.
		gameObject.Deactivate();
	}

	public void hide() 
	{
		// This also stops the Anims fades started here, so a hide in the middle of a round leaves
		// alphas where they were; initStage resets them on the next show.
		StopAllCoroutines();
		gameObject.Deactivate();
	}

	public void show()
	{
		gameObject.Activate();
		StartCoroutine(beginAnim());
	}

	void initStage() {
		pointer.gameObject.Activate();
		pointerMover.transform.localPosition = Vector3.zero;
		pointerSpinner.transform.eulerAngles = handRotateStart;
		Tools.Hide(pointer);
		Tools.Hide(pointerPressed);
		Tools.Hide(tapText);
		Tools.Hide(scoreText);
	}

	IEnumerator beginAnim()
	{
		// Resetting before the start delay keeps the pointer and texts invisible during
		// animStartDelay.
		initStage();
		yield return new WaitForSeconds(animStartDelay);
		for (var i=0; i<tipRepeats; i++) {
			// Resets again each round, because the hand coroutine from the last round is never
			// awaited.
			initStage();
			StartCoroutine(animateHand());
			yield return animateText();
		}
		hide();
	}

	/// <summary>
	/// Sets the round length: tapTextShowDelay + scoreTextShowDelay + fadeTime, which is 3 + 4 +
	/// 0.5 = 7.5 s with the defaults.
	/// </summary>
	IEnumerator animateText() {
		StartCoroutine(Anims.fadeIn (tapText, fadeTime, 0));
		yield return new WaitForSeconds(tapTextShowDelay);
		StartCoroutine(Anims.fadeOut (tapText, fadeTime, 0));
		StartCoroutine(Anims.fadeIn (scoreText, fadeTime, 0));
		yield return new WaitForSeconds(scoreTextShowDelay);
		yield return Anims.fadeOut (scoreText, fadeTime, 0);
	}

	IEnumerator animateHand() {
		// Only x comes from the four marker transforms; y and z stay at the mover's current
		// position. With the defaults the sequence takes 4 taps × 0.7 s + 3 moves × 0.5 s + 0.3 s
		// fade = 4.6 s, which fits inside a 7.5 s round.
		var pos1 = pointerMover.position;
		var pos2 = pos1;
		var pos3 = pos1;
		var pos4 = pos1;
		pos1.x = pointerPos1.position.x;
		
		pos2.x = pointerPos2.position.x;
		pos3.x = pointerPos3.position.x;
		pos4.x = pointerPos4.position.x;
		pointerMover.position = pos1;

		StartCoroutine(Anims.fadeIn(pointer, 0.3f, 0));
		yield return animateTap ();
		yield return animateMove (pos1, pos2);
		
		yield return animateTap ();

		yield return animateMove (pos2, pos3);
		yield return animateTap ();

		yield return animateMove (pos3, pos4);
		yield return animateTap ();

		yield return Anims.fadeOut(pointer, 0.3f, 0);
	}

	IEnumerator animateTap() {
		StartCoroutine(Anims.rotate(pointerSpinner, handRotateStart, Vector3.zero, handTapTime, 0, handRotateMode));
		// The pressed image starts fading in after 75% of handTapTime, which is 0.3 s with the
		// default of 0.4 s.
		StartCoroutine(Anims.fadeIn (pointerPressed, 0.2f, handTapTime * 0.75f));
		
		yield return new WaitForSeconds(tapHoldDelay);

		StartCoroutine(Anims.rotate(pointerSpinner, Vector3.zero, handRotateStart, handTapTime, 0, handRotateMode));
		StartCoroutine(Anims.fadeOut (pointerPressed, 0.2f, 0));
		
		// Waits only half of handTapTime, so the rotation back is still running when the next move
		// starts.
		yield return new WaitForSeconds(handTapTime * 0.5f);
	}

	IEnumerator animateMove(Vector3 pos1, Vector3 pos2) {
		var easeMode = Anims.Modes.EaseInOut;
		yield return Anims.move(pointerMover, pos1, pos2, handMoveTime, 0, easeMode);
	}
}
