using UnityEngine;

namespace Tether
{
	/// <summary>
	/// animations - Two gameObjects should help here.
	/// - one GameObject for scale/rotation work, etc. (and the AnimAutoBase to use)
	/// - one GameObject for look at camera (but only using rotation, so we don't disrupt other animations)
	/// Easy to combine several, and the 2nd gameobject will always pull the 1st in.
	/// </summary>
	public class AnimAutoRotate: AnimAutoBase {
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
		/// Updates the rotate.  Reset just rotates around this transform.
		/// </summary>
		void updateRotate()
		{
			// Unity treats localEulerAngles as degrees, so animMin and animMax are degrees per
			// axis.
			var pct = Anims.getPct ( getOffsetTime(), animPeriod, animMode, animCurve);

			// set our animations
			mTransform.localEulerAngles = Vector3.LerpUnclamped(animMin, animMax, pct);

		}
	}
}
