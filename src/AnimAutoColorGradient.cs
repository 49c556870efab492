/*
 * While playing, each frame advances the base class's local time, turns the offset time into a
 * percentage through Anims.getPct, and paints the gradient color at that percentage onto every
 * non-null UI graphic and sprite in the two arrays. Once setAlpha has been called, an alpha
 * override replaces the alpha of whatever color is applied.
 */
using UnityEngine;

public class AnimAutoColorGradient : Tether.AnimAutoBase {
    [Header ("Objects to Color")]
    public UnityEngine.UI.Graphic[] graphics;
    public SpriteRenderer[] sprites;

    [Header ("Color Gradient")]
    public Gradient gradient;

    [Header ("Animation Parameters")]
    private bool useAlphaOverride = false;
    private float forceAlpha = 1.0f;

    /// <summary>
    /// Holds the gradient color before any alpha override, so setAlpha can reapply it with a new
    /// alpha. Until the first update it is the default all-zero color.
    /// </summary>
    private Color lastColor;

    public override void play () {
        base.play ();
        localTime = 0.0f;
        animReverse = false;
    }

    void Update () {
        if (playing) {
            updateLocalTime ();
            updateColor ();
        }
    }

    private void updateColor () {
        float animPct = Anims.getPct (getOffsetTime (), animPeriod, animMode, animCurve);
        setAllColors (gradient.Evaluate (animPct));
    }

    private void setAllColors (Color color) {
        lastColor = color;
        if (useAlphaOverride) {
            color = Colors.alpha (color, forceAlpha);
        }

        if (graphics != null) {
            foreach (var graphic in graphics) {
                if (graphic != null) {
                    graphic.color = color;
                }
            }
        }

        if (sprites != null) {
            foreach (var sprite in sprites) {
                if (sprite != null) {
                    sprite.color = color;
                }
            }
        }
    }

    public void setAlpha (float newAlpha) {
        useAlphaOverride = true;
        forceAlpha = newAlpha;
        setAllColors (lastColor);
    }
}
