using UnityEngine;

namespace Tether
{
	/// <summary>
	/// animations - Two gameObjects should help here.
	/// - one GameObject for scale/rotation work, etc. (and the AnimAutoBase to use)
	/// - one GameObject for look at camera (but only using rotation, so we don't disrupt other animations)
	/// Easy to combine several, and the 2nd gameobject will always pull the 1st in.
	/// </summary>
	public class AnimAutoMove: AnimAutoBase {
		// using overall localtime - do not need any deltaTime values for movements like rotation.  Those are frame independent.
		
		// start and end for animations - like t0 and t1 in tweening for both scale and rotate
		public Vector3 animMin = Vector3.zero;
		public Vector3 animMax = Vector3.one;

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update ()
		{
			if ( playing )
			{	// update our timing
				updateLocalTime();
				updateRotate();
			}
		}

		/// <summary>
		/// Updates the local position.
		/// </summary>
		void updateRotate()
		{
			// LerpUnclamped lets a curve or offset push the position past animMin or animMax
			// instead of clamping it.
			var pct = Anims.getPct ( getOffsetTime(), animPeriod, animMode, animCurve);

			// set our animations
			mTransform.localPosition = Vector3.LerpUnclamped(animMin, animMax, pct);

		}
	}
}
