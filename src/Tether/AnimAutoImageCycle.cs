using UnityEngine;

namespace Tether
{
	/// <summary>
	/// animations - Two gameObjects should help here.
	/// - one GameObject for scale/rotation work, etc. (and the AnimAutoBase to use)
	/// - one GameObject for look at camera (but only using rotation, so we don't disrupt other animations)
	/// Easy to combine several, and the 2nd gameobject will always pull the 1st in.
	/// </summary>
	public class AnimAutoImageCycle: AnimAutoBase {
		// using overall localtime - do not need any deltaTime values for movements like rotation.  Those are frame independent.
		public GameObject[] images = null;			// set to all images in a GameObject such as Image_BG_SparksBlue/...
		
		public float imageCyclePeriod = 1.6f;
		public float scaleInTime = 0.3f;
		private GameObject activeImage = null;

		/// <summary>
		/// Init this instance.
		/// </summary>
		protected override void init()
		{
			base.init ();

			activeImage = null;

			// Runs from Awake, so every image starts hidden and images must be assigned before the
			// object first wakes.
			foreach ( var imgo in images ) {
				imgo.Deactivate ();
			}
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update ()
		{
			if (playing) {
				// update our timing
				updateLocalTime();
				updateAnim ();
			}
		}

		/// <summary>
		/// Updates the animation, showing the image for the current time.
		/// </summary>
		void updateAnim()
		{
			// cycle the images....
			int index = Mathf.FloorToInt( getOffsetTime () * images.Length * images.Length ) % images.Length;
			// Example with 4 images: an offset time of 0.3 gives floor(0.3 * 16) = 4, and 4 % 4
			// selects index 0.
			GameObject active = images [index];

			// only change images if they are a new one
			if ( active != activeImage ) {
				// Null only on the first switch after init, when no image has been shown yet.
				if ( activeImage != null ) {
					activeImage.Deactivate ();
				}

				activeImage = active;
				activeImage.Activate ();
			}

		}
	}
}
