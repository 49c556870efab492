using UnityEngine;

/// <summary>
/// A splash screen's settings asset, one per game in TetherBuildConfig.
/// </summary>
public class SplashScreenConfig : ScriptableObject
{
}
