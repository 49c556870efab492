/*
 * Shows the streak count and spawns pooled score popups that fade, move and scale before handing
 * their final text position to a callback. warmup must run before spawnStreakScore, because it
 * creates the pool and preloads four bonusPrefab instances. reset and setStreak only touch the
 * label and the stored count.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Class GolfStreakView.
/// </summary>
public class GolfStreakView : MonoBehaviour
{
    public Sprite[] bonusSprites;
    public GameObject bonusPrefab;

    private PrefabPool prefabPool;
    public Transform fxParent;

    public Text streakLabel;
    public Image streakBG;

    public float bonusAnimDelay = 0.5f;
    public float bonusAnimTime = 0.6f;
    public Vector2 bonusScale = Vector2.one;
    public Vector2 bonusMove = Vector2.zero;
    public bool bonusMoveVertical = true;
    
    private int streak;

    public void warmup()
    {
        prefabPool = new PrefabPool(fxParent);
        prefabPool.warmup(bonusPrefab, 4);
    }

    public void reset(bool animated)
    {
        streak = 0;
        streakLabel.text = "-";
    }

    public void setStreak(int newStreak, bool animated = true)
    {
        streak = newStreak;
        
        // A zero or negative streak shows the same dash that reset uses, instead of a number.
        if (streak <= 0)
        {
            streakLabel.text = "-";
            return;
        }

        streakLabel.text = Formatter.commaSep(streak);
    }

    public void spawnStreakScore(int bonusIndex, int score, Action<Vector3> onDone)
    {
        var bonus = prefabPool.getInstance (bonusPrefab);
        if (bonus != null)
        {
            var bonusText = bonus.GetComponent<Text> ();
            if (bonusText != null)
			    bonusText.text = Formatter.commaSep (score);

            var img = bonus.GetComponent<SpriteRenderer>();
            // An out-of-range index falls back to the nearest sprite: with three sprites, 5 picks
            // index 2 and -1 picks index 0.
            var d = Mathf.Clamp(bonusIndex, 0, bonusSprites.Length - 1);
			img.sprite = bonusSprites[d];

			var xform = bonus.transform;
            xform.SetAsLastSibling();
            // The popup is moved to the last sibling so it draws over the others, and it is placed
            // on its parent before any offset applies.
            xform.position = xform.parent.position;

            Vector3 start, end;
            // bonusMove.x is the start offset and bonusMove.y the end offset, along up or along
            // right. With (0, 50) and vertical movement, the popup travels from the parent to 50
            // units above it.
            if (bonusMoveVertical)
            {
                start = xform.position + Vector3.up * bonusMove.x;
                end = xform.position + Vector3.up * bonusMove.y;
            }
            else
            {
                start = xform.position + Vector3.right * bonusMove.x;
                end = xform.position + Vector3.right * bonusMove.y;
            }

            float fadeDuration = 0.2f;
            float fadeOutTime = 0.3f;
            float fadeOutDelay = 0.5f;
            if (img != null)
            {
                // The sprite fades in over 0.2s, holds for 0.5s, then fades out over 0.3s, so it
                // is gone about 1s after spawning.
                StartCoroutine(Anims.color(img, Colors.white(0f), Colors.white(1f), fadeDuration, 0f, Anims.Modes.EaseInOut, () =>
                {
                    StartCoroutine(Anims.color(img, Colors.white(1f), Colors.white(0f), fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut, () =>
                    {
                        // done
                    }));
                }));
            }

			StartCoroutine(Anims.move(xform, start, end, bonusAnimTime, 0f, Anims.Modes.EaseOut));
            float duration = 1f;
            var mode = Anims.Modes.Spring;
            // The scale tween lasts 1s. After it ends and bonusAnimDelay passes (1.5s in all with
            // defaults), the caller gets the text position and the instance is deactivated.
            StartCoroutine(Anims.scale(xform, bonusScale.x, bonusScale.y, duration, 0f, mode, () =>
            {
                StartCoroutine(Anims.delay(bonusAnimDelay, () =>
                {
                    if (onDone != null)
                        onDone(bonusText.transform.position);
                    bonus.SetActive(false);
                }));
            }));
        }
    }
}
