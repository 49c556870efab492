/*
 * Plays a staggered intro and outro over a row of Text elements each time the object is enabled,
 * then deactivates the object. Each element fades in and slides to its resting local position,
 * with a short gap before the next one starts. After a pause the elements leave one by one in the
 * same order. The resting positions are captured once in Awake, so every replay targets the layout
 * as designed and not wherever the last run left the elements.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using static Tools;
using static Extensions;

public class AnimSequenceLetters : MonoBehaviour {

	public Text[] elems;
	public float fadeTime = 0.3f;
	public float fadeOutDelay = 0.3f;
	public float moveOffset = 200f;
	public float moveTime = 1f;
	public float moveDelay = 0.025f;
	public Anims.Modes moveMode = Anims.Modes.Spring;
	public float moveOutDelay = 1f;
	public float moveOutTime = 0.6f;
	public Anims.Modes moveOutMode = Anims.Modes.EaseIn;
	public float outroDelay = 2f;
	/// <summary>
	/// Resting local positions, indexed in step with elems; both animations read these instead of
	/// the current transforms.
	/// </summary>
	Vector3[] positions;
	public bool animDirDown = false;

	void Awake() {
		positions = new Vector3[elems.Length];			
		for(int i = 0; i < elems.Length; i++)
			positions[i] = elems[i].transform.localPosition;
	}

	/// <summary>
	/// Chosen again on every enable; since the sequence ends by deactivating the object,
	/// re-enabling it replays from the start.
	/// </summary>
	void OnEnable() {
		if(animDirDown)
			StartCoroutine(animateDown());
		else
			StartCoroutine(animate());
	}

	IEnumerator animate() {

		int len = elems.Length;

		// Alpha is zeroed first so no element shows at full opacity before its own staggered fade
		// begins.
		for(int i = 0; i < len; i++)
			setAlpha(elems[i], 0f);

		// Expected length of the intro phase: with 10 elements and defaults, 10 × 0.025 + 1 = 1.25
		// s.
		DeviceMonitor.highFPS(len*moveDelay + moveTime);

		for(int i = 0; i < len; i++) {
			var i_pos = positions[i];
			StartCoroutine(Anims.fadeIn(elems[i], 0.3f));
			StartCoroutine(Anims.localMove(elems[i].transform, i_pos + new Vector3(-moveOffset,0,0), i_pos, moveTime, mode:moveMode));
			yield return new WaitForSeconds(moveDelay);
		}

		// The wait counts from the start of the last element's move, so with defaults (moveTime 1,
		// moveOutDelay 1) the exit begins just as the last element lands.
		yield return new WaitForSeconds(moveOutDelay);

		DeviceMonitor.highFPS(len*moveDelay + moveOutTime);

		for(int i = 0; i < len; i++) {
			var i_pos = positions[i];
			StartCoroutine(Anims.fadeOut(elems[i], fadeTime, fadeOutDelay));
			// Exit continues rightward by another moveOffset, so the elements leave in the
			// direction they came from.
			StartCoroutine(Anims.localMove(elems[i].transform, i_pos, i_pos + new Vector3(moveOffset,0,0), moveOutTime, mode:moveOutMode));
			yield return new WaitForSeconds(moveDelay);
		}

		yield return new WaitForSeconds(outroDelay);
		hide();

	}

	/// <summary>
	/// Same timing as animate, but elements travel between the parent's local origin and their
	/// resting positions; moveOffset is not used here.
	/// </summary>
	IEnumerator animateDown() {

		int len = elems.Length;

		for(int i = 0; i < len; i++)
			setAlpha(elems[i], 0f);

		DeviceMonitor.highFPS(len*moveDelay + moveTime);

		for(int i = 0; i < len; i++) {
			var i_pos = positions[i];
			StartCoroutine(Anims.fadeIn(elems[i], 0.3f));
			StartCoroutine(Anims.localMove(elems[i].transform, Vector3.zero, i_pos, moveTime, mode:moveMode));
			yield return new WaitForSeconds(moveDelay);
		}

		yield return new WaitForSeconds(moveOutDelay);

		DeviceMonitor.highFPS(len*moveDelay + moveOutTime);

		for(int i = 0; i < len; i++) {
			var i_pos = positions[i];
			StartCoroutine(Anims.fadeOut(elems[i], fadeTime, fadeOutDelay));
			StartCoroutine(Anims.localMove(elems[i].transform, i_pos, Vector3.zero, moveOutTime, mode:moveOutMode));
			yield return new WaitForSeconds(moveDelay);
		}

		yield return new WaitForSeconds(outroDelay);
		hide();

	}

	void hide() {
		gameObject.Deactivate();
	}

}
