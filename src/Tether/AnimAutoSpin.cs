using UnityEngine;

namespace Tether
{
	/// <summary>
	/// animations - Two gameObjects should help here.
	/// - one GameObject for scale/rotation work, etc. (and the AnimAutoBase to use)
	/// - one GameObject for look at camera (but only using rotation, so we don't disrupt other animations)
	/// Easy to combine several, and the 2nd gameobject will always pull the 1st in.
	/// </summary>
	public class AnimAutoSpin: AnimAutoBase {
		// using overall localtime - do not need any deltaTime values for movements like rotation.  Those are frame independent.
		
		// start and end for animations - like t0 and t1 in tweening for both scale and rotate
		public Vector3 animMin = Vector3.zero;
		public Vector3 animMax = Vector3.one * Mathf.PI;
		public Vector3 spinSpeed = Vector3.zero;		// set on x, or z for speed

		// keep the start vector of euler angles
		private Vector3 startAngles = new Vector3 ();

		/// <summary>
		/// Init this instance.
		/// </summary>
		protected override void init()
		{
			base.init();

			// Captured once at Awake so each OnEnable restores the pose the object was authored
			// with.
			startAngles = mTransform.localEulerAngles;
		}

		/// <summary>
		/// Raises the enable event.
		/// </summary>
		void OnEnable() 
		{	// show by starting
			// reset our starting values
			mTransform.localEulerAngles = startAngles;

			// This OnEnable is the one Unity calls for this component, so it repeats the play/stop
			// choice after restoring the angles.
			if ( looping || autoPlay )
			{	// start the animation
				play();
			}
			else
			{
				stop();
			}
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update ()
		{
			if ( playing )
			{
				// A non-zero spinSpeed selects continuous spinning in degrees per second and
				// ignores animMin, animMax and animCurve.
				if ( spinSpeed.sqrMagnitude > Mathf.Epsilon ) {
					// update our spin angle, then eturn
					updateTime( animPeriod, false );

					if ( mRB2D != null ) {
						// A 2D body rotates only about z, so the x and y parts of spinSpeed are
						// not used on this path.
						mRB2D.rotation += spinSpeed.z * Time.deltaTime;
					} else {
						var angles = mTransform.localEulerAngles;
						angles += ( spinSpeed * Time.deltaTime );

						mTransform.localEulerAngles = angles;
					}
                } else {
					// This path is time-driven through updateVector and ignores localTime and
					// animCurve.
					updateTime( animPeriod, animReflected );

					mTransform.localEulerAngles = updateVector ( animPeriod, animMode, animReflected, animMin, animMax, animPeriodOffset );
				}
			}
		}
	}
}
