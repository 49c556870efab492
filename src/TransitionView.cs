/*
 * Full-screen coloured cover that slides in to hide scene loads or other work, used through static
 * methods on the last instance to run Awake. LoadScene slides the cover in over animTime and then
 * loads the scene. ShowBlocker slides it in over blockTime and calls onDone. HideBlocker slides it
 * back out and deactivates it. While it is shown, its CanvasGroup blocks raycasts, so input
 * beneath it is stopped. PrepareForGame cancels any running slide, hides the cover at once and
 * moves it last among its siblings so it draws on top.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TransitionView : MonoBehaviour {
	public static TransitionView Instance;
	public CanvasGroup canvasGroup;
	public Image[] images;
	public float animTime = 0.4f;
	public float blockTime = 0.1f;
	void Awake() {
		Instance = this;
		// Starts hidden and not blocking input.
		_hideBlocker(false);
	}
	
	void setColor(Color color) {
		foreach (var image in images) {
			image.color = color;
		}
	}

	void _loadScene(string sceneName, Color color) {
		DeviceMonitor.highFPS();

		gameObject.SetActive(true);
		canvasGroup.alpha = 1;
		canvasGroup.blocksRaycasts = true;
		setColor(color);
		// Slides from one screen width to the side in to a local position of 0, covering the view.
		var onPos = new Vector3(Screen.width, 0, 0);
		var offPos = new Vector3(0,0,0);
		
		StartCoroutine(Anims.localMove(transform, onPos, offPos, animTime, 0, Anims.Modes.EaseInOut, () => {
			SceneManager.LoadScene(sceneName);
		}));	
	}

	public static void LoadScene(bool animated, string sceneName, Color? color = null) {
		if (animated && Instance != null) {
			DeviceMonitor.highFPS();
			// Black is the default colour.
			Instance._loadScene(sceneName, color ?? Colors.black());
		} else {
			// Loads at once when not animated or when there is no instance.
			SceneManager.LoadScene(sceneName);
		}
	}

	void _showBlocker(Color color, System.Action onDone, bool animated=true) {
		DeviceMonitor.highFPS();

		gameObject.SetActive(true);
		canvasGroup.alpha = 1;
		canvasGroup.blocksRaycasts = true;
		setColor(color);
		var onPos = new Vector3(Screen.width,0,0);
		var offPos = new Vector3(0,0,0);

		transform.position = onPos;
		if (animated) {
			StartCoroutine(Anims.localMove(transform, onPos, offPos, blockTime, 0, Anims.Modes.EaseInOut, () => {
				if (onDone != null) {
					onDone();
				}
			}));		
		} else {
			transform.localPosition = offPos;
			if (onDone != null) {
				onDone();
			}
		}
	}
	
	/// <summary>
	/// Requires Instance to exist, unlike HideBlocker, which returns quietly without one.
	/// </summary>
	public static void ShowBlocker(Color color, System.Action onDone, bool animated = true) {
		Instance._showBlocker(color, onDone, animated);
	}

	void _hideBlocker(bool animated=true) {
		if (!animated) {
			canvasGroup.alpha = 0;
			canvasGroup.blocksRaycasts = false;
			gameObject.SetActive(false);
			return;
		}

		DeviceMonitor.highFPS();

		gameObject.SetActive(true);
		canvasGroup.alpha = 1;
		canvasGroup.blocksRaycasts = true;
		setColor(Colors.black());
		var onPos = new Vector3(Screen.width,0,0);
		var offPos = new Vector3(0,0,0);
		transform.position = onPos;
		// The reverse of showing: moves from 0 to one screen width, then turns off blocking and
		// deactivates.
		StartCoroutine(Anims.localMove(transform, offPos, onPos, blockTime, 0, Anims.Modes.EaseInOut, () => {
			canvasGroup.alpha = 0;
			canvasGroup.blocksRaycasts = false;
			gameObject.SetActive(false);
		}));
	}

	public static void HideBlocker(bool animated = true) {
		if (Instance != null) {
			Instance._hideBlocker(animated);
		}
	}

	public static void PrepareForGame() {
		if (Instance == null) {
			return;
		}
		Instance.StopAllCoroutines();
		Instance._hideBlocker(false);
		// Last sibling draws on top of the others under the same parent.
		Instance.transform.SetAsLastSibling();
	}
}
