/*
 * Eased tweens are built as coroutine enumerators that run only when the caller starts them, for
 * example with StartCoroutine. Every tween goes through interp, which waits out a delay and then
 * each frame turns elapsed time into a progress value through getPct. That value goes to a setter
 * lambda that lerps an alpha, volume, position, rotation, scale or color. The wrapper methods are
 * not iterators, so starting values they read themselves (an audio source's volume, a graphic's
 * color, slideIn's position) are taken when the method is called, not when the coroutine starts.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Eased tweens as coroutines. Each advances by Time.deltaTime every frame once its delay has
/// passed, sets the exact end value, then calls its completion callback.
/// </summary>
public static class Anims
{
    /// <summary>
    /// Curve reads the curve passed to getPct or interp, so that argument must be set with this
    /// mode.
    /// </summary>
    public enum Modes { Linear, EaseIn, EaseOut, EaseInOut, Spring, SpringTight, SpringLoose, Curve }

    public enum SlideDir { Left, Right }

    /// <summary>
    /// The eased 0..1 progress at time t of duration: 0 for t &lt;= 0 (a pending delay), 1 from the
    /// end on. The Spring modes swing past 1 before settling; Curve reads the given curve.
    /// </summary>
    public static float getPct(float t, float duration, Modes mode, AnimationCurve curve = null)
    {
        // Checks t >= duration first, so a zero duration gives x = 1 at once. EaseInOut at x 0.25
        // gives 0.0625 × 2.5 = 0.15625.
        float x = t >= duration ? 1f : t <= 0f ? 0f : t / duration;
        switch (mode)
        {
            case Modes.EaseIn: return x * x;
            // EaseOut at x 0.5 gives 0.5 × 1.5 = 0.75, already three quarters of the way at half
            // the time.
            case Modes.EaseOut: return x * (2f - x);
            case Modes.EaseInOut: return x * x * (3f - 2f * x);
            // Spring at x 0.5 gives cos(1.25π) ≈ -0.707 times 0.5³ = 0.125, so 1 + 0.088 = 1.088,
            // which overshoots.
            case Modes.Spring: return spring(x, 2.5f, 3f);
            case Modes.SpringTight: return spring(x, 3.5f, 6f);
            case Modes.SpringLoose: return spring(x, 2.5f, 1.5f);
            case Modes.Curve: return curve.Evaluate(x);
            default: return x;
        }
    }

    // A damped cosine: 0 at the start and exactly 1 at the end, overshooting on the way.
    private static float spring(float x, float halfTurns, float damping)
    {
        // At x 0 the cosine and the power are both 1, giving 0. At x 1 the power is 0, giving
        // exactly 1. halfTurns sets how many half-swings occur, and damping sets how fast they
        // shrink.
        return 1f - Mathf.Cos(x * halfTurns * Mathf.PI) * Mathf.Pow(1f - x, damping);
    }

    /// <summary>
    /// Calls onDelay once as the start delay begins, then onUpdate with the eased progress every
    /// frame, ending with 1 (or the curve's end), then onComplete.
    /// </summary>
    public static IEnumerator interp(float time, float delay, Modes mode, Action<float> onUpdate,
                                     Action<float> onDelay = null, Action onComplete = null, AnimationCurve curve = null)
    {
        // Runs on the first MoveNext, before any frame of delay passes.
        onDelay?.Invoke(0f);
        // t starts at minus the delay, so time left over from the last delay frame carries into
        // the tween. For example, with delay 0.1 and a 0.3 s frame, the first update sees t 0.2.
        float t = -delay;
        while (t < 0f)
        {
            yield return null;
            t += Time.deltaTime;
        }
        // No update runs during the delay frames, so the target keeps its old value until then.
        while (t < time)
        {
            onUpdate(getPct(t, time, mode, curve));
            yield return null;
            t += Time.deltaTime;
        }
        // Always ends on the exact end value, even when time is 0 and the loop was skipped, or
        // when the last frame passed time.
        onUpdate(getPct(time, time, mode, curve));
        onComplete?.Invoke();
    }

    public static IEnumerator delay(float seconds, Action then)
    {
        // WaitForSeconds counts Unity's scaled game time.
        yield return new WaitForSeconds(seconds);
        then();
    }

    private static IEnumerator fade(Action<float> set, float from, float to, float time, float delay, Modes mode, Action complete)
    {
        // LerpUnclamped lets the Spring modes carry the value past to and back. For example, a
        // fadeIn at Spring can briefly set alpha above 1.
        return interp(time, delay, mode, p => set(Mathf.LerpUnclamped(from, to, p)), null, complete);
    }

    // Alpha 0 -> 1 (fadeIn) or 1 -> 0 (fadeOut) on everything under the object, as Tools.setAlpha.
    public static IEnumerator fadeIn(GameObject go, float time = 0.3f, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        return fade(a => Tools.setAlpha(go, a), 0f, 1f, time, delay, mode, complete);
    }

    public static IEnumerator fadeOut(GameObject go, float time = 0.3f, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        return fade(a => Tools.setAlpha(go, a), 1f, 0f, time, delay, mode, complete);
    }

    public static IEnumerator fadeOut(GameObject go, Action complete)
    {
        return fade(a => Tools.setAlpha(go, a), 1f, 0f, 0.3f, 0f, Modes.EaseInOut, complete);
    }

    public static IEnumerator fadeIn(Graphic graphic, float time = 0.3f, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        return fade(a => Tools.setAlpha(graphic, a), 0f, 1f, time, delay, mode, complete);
    }

    public static IEnumerator fadeIn(Graphic graphic, float time, float delay, Action complete)
    {
        return fadeIn(graphic, time, delay, Modes.EaseInOut, complete);
    }

    public static IEnumerator fadeOut(Graphic graphic, float time = 0.3f, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        return fade(a => Tools.setAlpha(graphic, a), 1f, 0f, time, delay, mode, complete);
    }

    public static IEnumerator fadeIn(SpriteRenderer sprite, float time = 0.3f, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        return fade(a => sprite.color = sprite.color.alpha(a), 0f, 1f, time, delay, mode, complete);
    }

    public static IEnumerator fadeOut(SpriteRenderer sprite, float time = 0.3f, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        return fade(a => sprite.color = sprite.color.alpha(a), 1f, 0f, time, delay, mode, complete);
    }

    // Volume 0 -> volume, or from the current volume -> 0.
    public static IEnumerator fadeIn(AudioSource src, float volume, float time, float delay, Modes mode)
    {
        return fade(v => src.volume = v, 0f, volume, time, delay, mode, null);
    }

    public static IEnumerator fadeOut(AudioSource src, float time, float delay, Modes mode, Action complete)
    {
        // The starting volume is read when this method is called, not when the coroutine starts.
        return fade(v => src.volume = v, src.volume, 0f, time, delay, mode, complete);
    }

    public static IEnumerator move(Transform t, Vector3 from, Vector3 to, float time, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        return interp(time, delay, mode, p => t.position = Vector3.LerpUnclamped(from, to, p), null, complete);
    }

    public static IEnumerator localMove(Transform t, Vector3 from, Vector3 to, float time, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        return interp(time, delay, mode, p => t.localPosition = Vector3.LerpUnclamped(from, to, p), null, complete);
    }

    public static IEnumerator rotate(Transform t, Vector3 fromEuler, Vector3 toEuler, float time, float delay, Modes mode)
    {
        // The Euler angles are lerped per component, so going from 350 to 10 turns back through
        // 180 instead of crossing 0.
        return interp(time, delay, mode, p => t.localEulerAngles = Vector3.LerpUnclamped(fromEuler, toEuler, p));
    }

    public static IEnumerator scale(Transform t, float from, float to, float time, float delay = 0f, Modes mode = Modes.EaseInOut,
                                    Action complete = null, AnimationCurve curve = null)
    {
        // Applies the same factor to x, y and z. The curve is read only under Modes.Curve.
        return interp(time, delay, mode, p => t.localScale = Vector3.one * Mathf.LerpUnclamped(from, to, p), null, complete, curve);
    }

    // x and y scale separately; z stays 1.
    public static IEnumerator scale2(Transform t, Vector2 from, Vector2 to, float time, float delay, Modes mode)
    {
        return interp(time, delay, mode, p =>
        {
            // Vector2 converts with z 0, which the next line resets to 1.
            Vector3 s = Vector3.LerpUnclamped(from, to, p);
            s.z = 1f;
            t.localScale = s;
        });
    }

    public static IEnumerator color(Graphic graphic, Color to, float time, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        // The graphic's current color is read now as the start.
        return color(graphic, graphic.color, to, time, delay, mode, complete);
    }

    public static IEnumerator color(Graphic graphic, Color from, Color to, float time, float delay, Modes mode, Action complete = null)
    {
        // Color.Lerp clamps p to 0..1, so Spring modes don't overshoot a color.
        return interp(time, delay, mode, p => graphic.color = Color.Lerp(from, to, p), null, complete);
    }

    public static IEnumerator color(SpriteRenderer sprite, Color from, Color to, float time, float delay, Modes mode, Action complete = null)
    {
        return interp(time, delay, mode, p => sprite.color = Color.Lerp(from, to, p), null, complete);
    }

    public static IEnumerator slideIn(Graphic graphic, SlideDir dir, float time, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        return slideIn(graphic.transform, dir, time, delay, mode, complete);
    }

    /// <summary>
    /// Slides in from one screen width off to the given side, to where the object is now.
    /// </summary>
    public static IEnumerator slideIn(Transform t, SlideDir dir, float time, float delay = 0f, Modes mode = Modes.EaseInOut, Action complete = null)
    {
        Vector3 to = t.localPosition;
        // Offsets local x by Screen.width. For example, with width 1080, Left and a target of
        // (0,0) start at (-1080,0,0).
        Vector3 from = to + (dir == SlideDir.Left ? Vector3.left : Vector3.right) * Screen.width;
        return localMove(t, from, to, time, delay, mode, complete);
    }
}
