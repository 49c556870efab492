/*
 * Extends the game timer view with two score-bonus popups, one built from bonusAddPrefab and one
 * from streakPrefab. Each setScoreWith method computes the change from currentScore and spawns a
 * popup that scales in and moves. Only when the popup finishes does the method pass the delta and
 * the popup's final position to spawnScoreDeltaEffect and startCollecting. currentScore is updated
 * at once, so a second call measures its delta from the new target rather than from the shown
 * value. warmup must run first so the pool holds streakPrefab instances.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Class GolfTimerView. Playing timer display.
/// </summary>
public class GolfTimerView : GameTimerView
{
    public float bonusScaleTime = 1f;
    public Anims.Modes bonusScaleMode = Anims.Modes.Spring;

    public float bonusMoveTime = 1f;
    public Anims.Modes bonusMoveMode = Anims.Modes.EaseOut;
    public float bonusDelayMin;
    public float bonusCenterRange = 0.3f;
    public Vector2 bonusMove = new Vector2(0f, 100f);
    public Sprite[] streakSpriteSubtext;

    public Vector2 streakMove = new Vector2(0f, -200f);

    public GameObject streakPrefab;

    public override void warmup()
    {
        base.warmup();
        // Adds three streakPrefab instances on top of what the base warmup preloads into the
        // shared pool.
        prefabPool.warmup(streakPrefab, 3);
    }

    public void setScoreWithStackBonus(float newScore, Vector3 startPos, int bonusIndex, bool sideMove = false)
    {
        // An unchanged score spawns nothing and leaves currentScore as it is.
        if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
            return;

        var delta = newScore - currentScore;
        spawnStackBonusEffect(delta, startPos, bonusIndex, sideMove, (pos) =>
        {
            spawnScoreDeltaEffect(delta, pos, string.Empty);
            startCollecting(delta);
        });

        currentScore = newScore;
    }
    
    public void spawnStackBonusEffect(float delta, Vector3 startPos, int bonusIndex, bool sideMove, Action<Vector3> onDone)
    {
        DeviceMonitor.highFPS();
        var delay = bonusDelayMin;
        lastInfoEffectTime = Time.timeSinceLevelLoad;

        var go = prefabPool.getInstance(bonusAddPrefab);
        
        var xform = go.transform;

        // The popup is reparented to the view's grandparent without keeping its world position, so
        // the reset local scale and position apply in that space.
        xform.SetParent(transform.parent.parent, false);
        xform.localScale = Vector3.one;
        xform.localPosition = Vector3.zero;
        
        // get components
        var got = go.GetComponentInChildren<Text>();
        if (got != null)
        {
            var txtAmount = "+" + Mathf.RoundToInt(delta).ToString();
            got.text = txtAmount;
            got.color = ColorController.textPrimary();
        }
        
        // bonus sprite
        var img = go.GetComponentInChildren<Image>();
        // An index past the end uses the last combo sprite, and a negative one uses the first.
        var d = Mathf.Clamp(bonusIndex, 0, comboSprites.Length - 1);
        img.sprite = comboSprites[d];
        
        var start = startPos;
        // The popup moves down by bonusMove.y. With the default (0, 100), a popup at startPos (0,
        // 500) ends at (0, 400).
        var end = startPos - Vector3.up * bonusMove.y;
        if (sideMove)
        {
            // Side moves push toward the centre: a start right of x = 0 moves left by bonusMove.x,
            // and any other start moves right.
            if (start.x > 0f)
            {
                end.x -= bonusMove.x;                
            }
            else
            {
                end.x += bonusMove.x;
            }
        }

        var scaleMax = 1f;
        var fadeDuration = 0.25f;
        var fadeOutTime = 0.15f;
        var fadeOutDelay = 0.5f;
        StartCoroutine(Anims.fadeIn(got, fadeDuration, delay));
        StartCoroutine (Anims.scale (xform, 0f, scaleMax, bonusScaleTime, delay, bonusScaleMode, null, null));
        StartCoroutine(Anims.move(xform, start, end, bonusMoveTime, delay, bonusMoveMode, () =>
        {
            DeviceMonitor.highFPS();
            StartCoroutine(Anims.fadeOut(got, fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut));
            if (onDone != null)
            {
                // Timing after the move: the label starts fading out at 0.5s, onDone fires at
                // 0.5s, and the scale-out runs from 0.5s to 0.9s before deactivation. This means
                // the reported position is read while the popup is still active.
                StartCoroutine(Anims.delay(fadeOutDelay, () =>
                {
                    onDone(got.transform.position);
                }));
            }

            var finalScaleTime = 0.4f;
            StartCoroutine (Anims.scale (xform, scaleMax, 0f, finalScaleTime, fadeOutDelay, Anims.Modes.EaseIn, () => {
                go.Deactivate();
            }, null));
        }));
    }    

    public void setScoreWithStreakBonus(float newScore, Vector3 startPos, int bonusIndex, float extraScale = 1f)
    {
        if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
            return;
        
        var delta = newScore - currentScore;
        spawnStreakBonusEffect(delta, startPos, bonusIndex, extraScale, (pos) =>
        {
            spawnScoreDeltaEffect(delta, pos, string.Empty);
            startCollecting(delta);
        });
        
        currentScore = newScore;
    }
    
    public void spawnStreakBonusEffect(float delta, Vector3 startPos, int bonusIndex, float extraScale, Action<Vector3> onDone)
    {
        DeviceMonitor.highFPS();
        var delay = bonusDelayMin;
        lastInfoEffectTime = Time.timeSinceLevelLoad;

        var go = prefabPool.getInstance(streakPrefab);
        
        var xform = go.transform;

        xform.SetParent(transform.parent.parent, false);
        xform.localScale = Vector3.one;
        xform.localPosition = Vector3.zero;
        
        // get components
        var txtAmount = "+" + Mathf.RoundToInt(delta).ToString();
        
        // bonus sprite
        var d = Mathf.Clamp(bonusIndex, 0, streakSprites.Length - 1);
        
        var bonusView = go.GetComponent<GolfStreakBonusView>();
        // The clamp uses the length of streakSprites, so streakSpriteSubtext needs at least as
        // many entries. The streak sprite goes to the bonus image and the subtext sprite to the
        // streak image.
        bonusView.show(txtAmount, streakSprites[d], streakSpriteSubtext[d]);
        
        var start = startPos + Vector3.up * streakMove.x;
        // streakMove.x offsets the start and streakMove.y sets the travel, both vertically. The
        // default (0, -200) starts at startPos and ends 200 units below it.
        var end = start + Vector3.up * streakMove.y;

        // extraScale sets the peak size, so both the grow and the final shrink use it.
        var scaleMax = extraScale;
        var fadeDuration = 0.25f;
        var fadeOutTime = 0.15f;
        var fadeOutDelay = 0.5f;
        bonusView.fadeInLabel(fadeDuration, delay);
        StartCoroutine (Anims.scale (xform, 0f, scaleMax, bonusScaleTime, delay, bonusScaleMode, null, null));
        StartCoroutine(Anims.move(xform, start, end, bonusMoveTime, delay, bonusMoveMode, () =>
        {
            DeviceMonitor.highFPS();
            bonusView.fadeOutLabel(fadeOutTime, fadeOutDelay);
            if (onDone != null)
            {
                StartCoroutine(Anims.delay(fadeOutDelay, () =>
                {
                    onDone(bonusView.getLabelPosition());
                }));
            }

            var finalScaleTime = 0.4f;
            StartCoroutine (Anims.scale (xform, scaleMax, 0f, finalScaleTime, fadeOutDelay, Anims.Modes.EaseIn, () => {
                go.Deactivate();
            }, null));
        }));
    }    
}
