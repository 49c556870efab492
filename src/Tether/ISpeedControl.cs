using UnityEngine;

namespace Tether
{
	/// <summary>
	/// diffPct is a difficulty fraction, with implementers scaling their speed from it.
	/// </summary>
	public interface ISpeedControl
	{
		// set our speed difficulty control
		void setDifficulty(float diffPct);
	}
}
