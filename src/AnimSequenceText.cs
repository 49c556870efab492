/*
 * Shows each entry of messages in turn in one label: fade in, hold, fade out, pause. The sequence
 * restarts from the first message on every enable.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using static Tools;
using static Extensions;

public class AnimSequenceText : MonoBehaviour {

	public Text label;
	public float displayTime = 2f;
	public float delayTime = 1f;
	public float delayChar = 0.01f;

	public string[] messages;

	void OnEnable() {
		reset();
		StartCoroutine(displayMessages());
	}

	void OnDisable() {
		reset();
	}

	/// <summary>
	/// Runs on both enable and disable so a cut-short run leaves no coroutine going and no leftover
	/// text.
	/// </summary>
	void reset() {
		StopAllCoroutines();
		label.text = string.Empty;
	}

	IEnumerator displayMessages() {

		Hide(label);

		for(int msgIdx = 0; msgIdx < messages.Length; msgIdx++) {

			label.text = messages[msgIdx];

			yield return Anims.fadeIn(label, 0.3f);

			// Hold time grows with length: a 50-character message holds 2 + 50 × 0.01 = 2.5 s with
			// defaults.
			float duration = displayTime + messages[msgIdx].Length * delayChar;
			yield return new WaitForSeconds(duration);

			yield return Anims.fadeOut(label, 0.3f);

			yield return new WaitForSeconds(delayTime);

		}

	}

}
