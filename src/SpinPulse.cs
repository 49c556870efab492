/*
 * Drives a looping scale pulse and a rotation from level time, each shaped by an easing mode from
 * Anims. Reflected cycles run forward and then backward, so the value ping-pongs.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class SpinPulse : MonoBehaviour
{
	public bool scaleActive = true;
	public bool scaleReflected = true;
	public Anims.Modes scaleMode = Anims.Modes.Linear;
	
	public float scalePeriod = 1f;
	
	[Space]

	public bool spinActive = true;
	public Anims.Modes spinMode = Anims.Modes.Linear;

	[Space]
	
	public float scalePeriodOffset;
	
	public Vector3 scaleMin, scaleMax;
	
	[Space]
	
	public float spinPeriod;
	public bool spinReflected;
	public Vector3 spinSpeed, spinSpeedMax;

	void Update()
	{
		if ( scaleActive )
		{
			float time = scalePeriodOffset + Time.timeSinceLevelLoad;
			float delta = time % scalePeriod;
			float pct;
			// Odd-numbered periods run backward: with period 1 and time 1.25, period 1 is odd, so
			// 0.75 of the period is passed in.
			if ( scaleReflected )
			{
				// figure out whether it's in the forward or reverse part of period
				
				if ( ((Mathf.FloorToInt(time/scalePeriod) & 1) == 1) )
				{
					// part 2
					pct = Anims.getPct(scalePeriod - delta, scalePeriod, scaleMode);
				}
				else
				{
					// part 1
					pct = Anims.getPct(delta, scalePeriod, scaleMode);
				}
			}
			else
			{
				pct = Anims.getPct(delta, scalePeriod, scaleMode);
			}
		
			// LerpUnclamped lets pct values outside 0..1 extrapolate past scaleMin and scaleMax.
			transform.localScale = Vector3.LerpUnclamped(scaleMin, scaleMax, pct);
		}
	
		if ( spinActive )
		{
			if ( spinPeriod <= 0f )
			{
				// A period of zero or less spins at a constant spinSpeed in degrees per second on
				// each axis.
				transform.localEulerAngles += spinSpeed * Time.deltaTime;
			}
			else
			{
				float delta = Time.timeSinceLevelLoad % spinPeriod;
				
				float pct;
				if ( spinReflected )
				{
					if ( ((Mathf.FloorToInt(Time.timeSinceLevelLoad/spinPeriod) & 1) == 1) )
					{
						pct = Anims.getPct(spinPeriod - delta, spinPeriod, spinMode);
					}
					else
					{
						pct = Anims.getPct(delta, spinPeriod, spinMode);
					}
				}
				else
				{
					pct = Anims.getPct(delta, spinPeriod, spinMode);
				}
				
				// The rate eases between spinSpeed and spinSpeedMax over the period, and unlike
				// the scale cycle, this cycle ignores scalePeriodOffset.
				transform.localEulerAngles += Vector3.LerpUnclamped(spinSpeed, spinSpeedMax, pct) * Time.deltaTime;
			}
		}
	}
}
