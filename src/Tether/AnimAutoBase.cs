using UnityEngine;

namespace Tether
{
	/// <summary>
	/// Anima auto base.
	/// </summary>
	public class AnimAutoBase : MonoBehaviour {
		public bool looping = true;		// animation toggles between for/back (pct 0 to 1.0, then back to 0.0)
		protected bool playing = true;		// are we playing
		
		protected Transform mTransform = null;
		protected Rigidbody mRB = null;
		protected Rigidbody2D mRB2D = null;
		protected float startTime = 0.0f;

		// looping offset (offset animation time)
		public bool autoPlay = false;							// should we start the animation automatically
		protected bool animReverse = false;						// When showing, should we do the animation from max to min, or min to max
		public float animPeriodOffset = 0.0f;		// move the animation pct forward or backwards in cycle before processing the anim

		// pct 0 to 1 (n to 1) is "time" for the animation.  Sort of like a ProgressBar, but for multiple anim strategies.
		protected float localTime = 0.0f;			// our animation clock in secs
		
		// our time info (used with Anim methods above to create timing desired)
		[Header("Time Controls")]
		public float animPeriod = 1.0f;							// 1 second
		public Anims.Modes animMode = Anims.Modes.Linear;		// our anim mode
		public AnimationCurve animCurve = null;					// used with Anims.Modes.Curve (overrides animMode)

		public bool animReflected = true;						// should we deflect the anim up and back down, or just to min
		
		/// <summary>
		/// Awake this instance.
		/// </summary>
		void Awake()
		{	// cache things for speedups
			mTransform = transform;
			mRB = GetComponent<Rigidbody>();
			mRB2D = GetComponent<Rigidbody2D>();

			// Runs after the component lookups so an init override can already use mTransform, mRB
			// and mRB2D.
			init();
		}

		/// <summary>
		/// Init this instance... handy since Awake is not virtual, and you can override this.
		/// </summary>
		protected virtual void init()
		{	// just a place holder if someone wants it
		}

		/// <summary>
		/// Raises the enable event.
		/// </summary>
		void OnEnable() 
		{	// show by starting
			// Runs on every enable, so re-showing the object restarts the animation from time zero
			// instead of resuming it.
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
		/// Play this instance, starting it.
		/// </summary>
		public virtual void play()
		{	// start the anim
			// Level-relative clock, so a scene load also resets what getTimeDelta and updateVector
			// measure against.
			startTime = Time.timeSinceLevelLoad;
			playing = true;

			// reset this
			localTime = 0;
			animReverse = false;
		}
		
		/// <summary>
		/// Stop this instance.  Use this to stop when playing = false.
		/// </summary>
		public virtual void stop()
		{	// stop the anim
			playing = false;
			// do NOT call Extensions.Deactivate( gameObject ) here - resets callbacks (leave gameobject active)
		}

		/// <summary>
		/// Gets the time delta.  This is the elapsed time since START.
		/// </summary>
		/// <returns>The time delta.</returns>
		protected float getTimeDelta()
		{	// used as is, or in conjunction with the below functions.
			return Time.timeSinceLevelLoad - startTime; 
		}

		/// <summary>
		/// Update the local time.  This is the elapsed time we play as a single attempt to go A->B.
		/// </summary>
		public virtual void updateLocalTime()
		{
			// The reverse leg counts localTime down from animPeriod toward 0; it is only entered
			// when animReflected is set.
			if (animReverse) {
				localTime -= Time.deltaTime;
				
				if (localTime <= 0) {
					if (looping) {
						// Mirrors the undershoot so no time is lost at the turn, e.g. -0.05
						// becomes 0.05 and the clock heads forward again.
						localTime = -localTime;
						animReverse = false;
					} else {
						stop();
					}
				}
			} else {
				localTime += Time.deltaTime;
				if (localTime >= animPeriod) {
					if (animReflected) {
						// Folds the overshoot back, e.g. with animPeriod 1 a localTime of 1.1
						// becomes 0.9 and starts counting down.
						localTime = animPeriod - (localTime - animPeriod);  // go back
						animReverse = true;
					} else {
						// When looping without reflection, localTime is not wrapped here;
						// getOffsetTime folds it back into range.
						if (!looping) {
							stop();
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the offset time.
		/// This is called after we get the LocalTime and TimeDelta for our animation's effective "time"
		/// </summary>
		/// <returns>The offset time.</returns>
		protected float getOffsetTime()
		{	// get the offset into the anim (shift period)
			var newTime = localTime;
			// animPeriodOffset is a fraction of the period, e.g. period 2 and offset 0.25 shift
			// the clock by 0.5 s.
			var offset = animPeriod * animPeriodOffset;

			if ( animReverse )
			{
				newTime -= offset;
				if ( newTime <= 0.0f ) {
					// Mirrors a negative result back into range so the reversed leg never yields a
					// time below zero.
					newTime = -newTime;
				}
			}
			else 
			{
				newTime += offset;
				
				if ( newTime >= animPeriod )
				{
					if ( animReflected ) {
						newTime = animPeriod - (newTime - animPeriod);  // go back
					} else {
						// Non-reflected time wraps, e.g. period 1 and time 1.3 give 0.3.
						newTime = newTime % animPeriod;
					}
				}
			}
			
			return newTime;
		}

		/// <summary>
		/// Updates the time.  Handles non-loop stoppage.  Virtual, so can be overridden for custom behaviors
		/// </summary>
		/// <returns><c>true</c>, if time was updated, <c>false</c> otherwise.</returns>
		/// <param name="period">Period.</param>
		/// <param name="reflected">If set to <c>true</c> reflected.</param>
		protected virtual bool updateTime( float period, bool reflected )
		{	// make sure we stop the animated values in the real time
			if ( playing && !looping )
			{	// make sure we are not way past this!  (backup)
				var delta = getTimeDelta();
				// Example: period 1 with reflection stops after 2 s of real time, one second out
				// and one back.
				var stopTime = period * ( reflected ? 2 : 1 );  // we go out, then back if true
				
				if ( delta >= stopTime )
				{	// stop the anim
					stop();
				}
				// Returns true on every non-looping frame while playing, including the frame that
				// calls stop().
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates the vector.  Override in your class, and call updateTime() then updateVector.  
		/// Do it in Update or LateUpdate, whichever you prefer.  However, don't do it in FixedUpdate or OnGUI, as they are out of phase with animations
		/// </summary>
		/// <returns>The vector.</returns>
		/// <param name="period">Period.</param>
		/// <param name="mode">Mode.</param>
		/// <param name="reflected">If set to <c>true</c> reflected.</param>
		/// <param name="minVec">Minimum vec.</param>
		/// <param name="maxVec">Max vec.</param>
		/// <param name="periodOffset">Period offset.</param>
		protected Vector3 updateVector( float period, Anims.Modes mode, bool reflected, 
		                                Vector3 minVec, Vector3 maxVec, float periodOffset = 0.0f )
		{
			// Measures elapsed real time since play(), not localTime, so updateLocalTime state has
			// no effect here.
			var timeDelta	= ( Time.timeSinceLevelLoad - startTime ) + periodOffset;
			var cyclePos	= timeDelta % period;
			float pct = 0;

			if ( reflected ) {
				// The parity of whole periods elapsed picks the direction: odd counts run
				// backward, even counts forward.
				if ( ( Mathf.FloorToInt( timeDelta / animPeriod ) & 1 ) == 1 ) {
					pct = Anims.getPct( animPeriod - cyclePos, animPeriod, mode );
				} else {
					pct = Anims.getPct( cyclePos, animPeriod, mode );
				}
			} else {
				pct = Anims.getPct( cyclePos, animPeriod, mode );
			}

			// LerpUnclaped as we may shift the Lerp and have it go outside 0 to 1 range, and don't want it clamped
			return Vector3.LerpUnclamped( minVec, maxVec, pct );
		}
	}
}
