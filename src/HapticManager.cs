/*
 * Static haptic hooks for impacts, notifications, selection changes and generator setup,
 * preparation and release; every method body here is empty, so each call does nothing.
 */
using UnityEngine;

public class HapticManager
{
	public static void SetupHapticGenerators()
	{
	}

	public static void PrepareHapticEngine()
	{
	}

	public static void TriggerImpactLight()
	{
	}

	public static void TriggerImpactMedium()
	{
	}

	public static void TriggerImpactHeavy()
	{
	}

	public static void TriggerNotificationSuccess()
	{
	}

	public static void TriggerNotificationWarning()
	{
	}

	public static void TriggerNotificationError()
	{
	}

	public static void TriggerSelectionChange()
	{
	}

	public static void ReleaseHapticGenerators()
	{
	}
}
