/*
 * Drives the display beside a card stack. It shows the stack's blackjack sum, or a low/high pair
 * when the sum is split, with an optional scale bump. On a solve or a bust it moves a flare and
 * spawns effects through Blitz21TimerView. It also fades and slides a hint arrow. updateHint and
 * Update share showHintTime: an animated enable starts a countdown, and Update reveals the arrow
 * when the countdown runs out. hintFadeRoutine tracks an arrow fade-out so that a later enable can
 * cancel it.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Random=UnityEngine.Random;

public class Blitz21StackView : MonoBehaviour
{
    [FoldoutGroup("Refs")] public Transform      flare;
    [FoldoutGroup("Refs")] public Text           scoreLabel;
    [FoldoutGroup("Refs")] public Text           scoreSplitLow;
    [FoldoutGroup("Refs")] public Text           scoreSplitHi;
    [FoldoutGroup("Refs")] public GameObject     scoreSplitParent;
    [FoldoutGroup("Refs")] public CardStack      stack;

    [FoldoutGroup("Hints")] public Image hintArrow;
    [FoldoutGroup("Hints")] public float hintArrowMaxAlpha = 0.2f;
    [FoldoutGroup("Hints")] public float hintArrowFadeTime = 0.5f;
    [FoldoutGroup("Hints")] public float hintMoveDist      = 50f;
    [FoldoutGroup("Hints")] public float hintMoveTime      = 0.5f;
    [FoldoutGroup("Hints")] public float hintMoveDelay     = 0f;
    [FoldoutGroup("Hints")] public Anims.Modes hintMoveMode = Anims.Modes.EaseOut;

    [FoldoutGroup("FX")] public Transform    parentSolveStack;
    [FoldoutGroup("FX")] public GameObject   fxSolveStack;
    [FoldoutGroup("FX")] public GameObject   fxBustStack;
                         
    [FoldoutGroup("FX")] public Transform    parentSolveScore;
    [FoldoutGroup("FX")] public GameObject   fxSolveScore;
    [FoldoutGroup("FX")] public GameObject   fxBustScore;
                         
    [FoldoutGroup("FX")] public Vector2      flareDist  = new Vector2(-300, 400);
    [FoldoutGroup("FX")] public float        flareTime  = 0.5f;
    [FoldoutGroup("FX")] public Anims.Modes  flareMode  = Anims.Modes.Linear;
                         
    [FoldoutGroup("FX")] public float        scoreBumpScale = 2f;
    [FoldoutGroup("FX")] public float        scoreBumpScaleSplit = 1.5f;
    [FoldoutGroup("FX")] public float        scoreBumpTime  = 0.3f;
    [FoldoutGroup("FX")] public float        scoreBumpDelay = 0.2f;
    [FoldoutGroup("FX")] public Anims.Modes  scoreBumpMode  = Anims.Modes.EaseOut;

    private float showHintTime;
    private Coroutine hintFadeRoutine;
    public  float showHintDelay = 3f;

    private void Awake()
    {
        // Starts in single-score mode with every text empty, so nothing shows until updateScore
        // runs.
        scoreSplitParent.Deactivate();
        scoreLabel.gameObject.Activate();
        scoreLabel.text    = string.Empty;
        scoreSplitHi.text  = string.Empty;
        scoreSplitLow.text = string.Empty;
    }

    public void showFlare(bool isSolved)
    {
        // A solve moves the flare upward from flareDist.x to flareDist.y (−300 to 400 by default);
        // a bust runs the same path in reverse.
        float from = isSolved ? flareDist.x : flareDist.y;
        float to   = isSolved ? flareDist.y : flareDist.x;
        StartCoroutine(Anims.localMove(flare, Vector3.up * from, Vector3.up * to, flareTime, mode:flareMode));

        GameObject prefabStack = isSolved ? fxSolveStack : fxBustStack;
        GameObject prefabScore = isSolved ? fxSolveScore : fxBustScore;

        if(prefabStack != null)
        {
            Transform effectTransform = Blitz21TimerView.instance.spawnEffect(prefabStack).transform;
            RectTransform    stackRect       = (RectTransform)stack.transform;

            // Without a placement anchor, the stack effect is placed below the stack's position,
            // offset by the stack rect's height.
            effectTransform.position = (parentSolveStack != null) ?
                parentSolveStack.position :
                stack.transform.position + (Vector3.down * stackRect.rect.height);
        }

        if(prefabScore != null)
        {
            GameObject effectObj = Blitz21TimerView.instance.spawnEffect(prefabScore);

            effectObj.transform.position = (parentSolveScore != null) ?
                parentSolveScore.position : scoreLabel.transform.position;
        }
    }

    public void updateScore(bool animated)
    {
        bool isSplitSum;
        // The out flag decides whether the single label or the split pair is shown, and the layout
        // is switched on every call.
        int  newScore = stack.blackjackSum(out isSplitSum);

        if(isSplitSum)
        {
            scoreSplitParent.Activate();
            scoreLabel.gameObject.Deactivate();

            // The low value is ten less than the returned sum, e.g. a split sum of 17 shows 7 and
            // 17.
            scoreSplitLow.text = Formatter.commaSep(newScore - 10);
            scoreSplitHi.text  = Formatter.commaSep(newScore);

            if(animated)
            {
                StartCoroutine(Anims.scale(scoreSplitLow.transform, scoreBumpScaleSplit, 1, scoreBumpTime, mode:scoreBumpMode));
                // The high value's bump waits scoreBumpDelay, so the two numbers pop one after the
                // other.
                StartCoroutine(Anims.scale(scoreSplitHi.transform, scoreBumpScaleSplit, 1, scoreBumpTime, scoreBumpDelay, scoreBumpMode));
            }
        }
        else
        {
            scoreSplitParent.Deactivate();
            scoreLabel.gameObject.Activate();

            scoreLabel.text = Formatter.commaSep(newScore);

            if(animated)
            {
                StartCoroutine(Anims.scale(scoreLabel.transform, scoreBumpScale, 1, scoreBumpTime, mode:scoreBumpMode));
            }
        }
    }

    public void updateHint(bool enabled, bool animated = true)
    {
        if(animated)
        {
            if(enabled && !hintArrow.enabled)
            {
                // for bust animations, we want to show the arrows after a short delay
                showHintTime = showHintDelay;
                // Arms the countdown that Update uses to reveal the arrow; the arrow stays
                // disabled until then.
                hintArrow.enabled = false;
            }
            else if(!enabled && hintArrow.enabled)
            {
                // Cancels any pending reveal, fades the arrow to transparent white, and disables
                // it and clears the handle in the completion callback.
                showHintTime = 0;
                hintFadeRoutine = StartCoroutine(Anims.color(hintArrow, Colors.white(0), hintArrowFadeTime, 0, Anims.Modes.EaseInOut,
                () =>
                {
                    hintArrow.enabled = false;
                    hintFadeRoutine = null;
                }
                ));
            }
            else
            {
                // An enable that arrives while a fade-out is running stops that fade and fades the
                // arrow back up to hintArrowMaxAlpha, so the completion callback never disables
                // it.
                if(enabled && hintFadeRoutine != null)
                {
                    StopCoroutine(hintFadeRoutine);
                    hintFadeRoutine = null;
                    StartCoroutine(Anims.color(hintArrow, Colors.white(hintArrowMaxAlpha), hintArrowFadeTime, 0, Anims.Modes.EaseInOut));
                }
                hintArrow.enabled = enabled;
                showHintTime = 0;
            }
        }
        else
        {
            // The non-animated path sets the arrow state directly and cancels any pending reveal.
            hintArrow.enabled = enabled;
            showHintTime = 0;
        }
    }

    private void Update()
    {
        if(showHintTime > 0)
        {
            // Counts down by frame time; the reveal runs once, on the frame the timer crosses
            // zero.
            showHintTime -= Time.deltaTime;

            if(showHintTime <= 0)
            {
                // The arrow is enabled fully transparent and then faded up to hintArrowMaxAlpha.
                hintArrow.enabled = true;
                hintArrow.color = Colors.white(0);

                StartCoroutine(Anims.color(hintArrow, Colors.white(hintArrowMaxAlpha), hintArrowFadeTime, 0, Anims.Modes.EaseInOut));

                RectTransform hintArrowTransform = (RectTransform)hintArrow.transform;
                RectTransform stackRect          = (RectTransform)hintArrow.transform.parent;

                Vector3 start = Vector3.zero;
                Vector3 end   = Vector3.up * hintMoveDist;

                // Start and end are passed in reverse, so the arrow slides from hintMoveDist above
                // its resting position back down to zero.
                StartCoroutine(Anims.localMove(hintArrow.transform, end, start, hintMoveTime, hintMoveDelay, hintMoveMode));
            }
        }
    }
}
