using UnityEngine;
using UnityEngine.UI;

using static Extensions;

public class CanvasFramer : MonoBehaviour {

	public Canvas canvas;
	public Camera cam;

	void Start() {
		if(cam == null)
			cam = gameObject.GetComponent<Camera>();
	}

	void Update() {
		frameCanvas();
	}

	/// <summary>
	/// Runs every frame so the camera follows canvas size and position changes.
	/// </summary>
	void frameCanvas() {
		// set camera z offset so that the entire canvas is visible
		// based on frustum geometry using the camera vertical fov
		Rect canvasRect = canvas.transform.worldRect();
		float tan = Mathf.Tan(Mathf.Deg2Rad*cam.fieldOfView*0.5f);
		// Distance at which half the canvas height fills half the vertical field of view: d =
		// (h/2) / tan(fov/2).
		float height = (canvasRect.height/2f)/tan;
		transform.position = new Vector3(canvas.transform.position.x, canvas.transform.position.y, -height);
	}

	public void shake() {

	}
}
