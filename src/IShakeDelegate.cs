/*
 * Receives a single callback when a shake is activated.
 */
using UnityEngine;

public interface IShakeDelegate
{
	void shakeActivated();
}
