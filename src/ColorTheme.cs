/*
 * Inspector-set colour settings: background and gradients, text, grid, a key palette, and hue,
 * saturation and value parameters for random colours.
 */
using UnityEngine;

public class ColorTheme : MonoBehaviour
{
	// Background first go
	public Color background;
	public Color backgroundGradient1;
	public Color backgroundGradient2;
	public Color textPrimary;
	public Color textSecondary;
	public Color textHightlight;
	public Color gridColor;
	public float randomOffset;
	public Color[] keyColors;
	public float randomHStep = 0.05f;
	public float randomSat = 0.725f;
	public float randomVal = 0.9f;
}
