/*
 * Shows the end-of-game summary popup. showAnimated stores the values and colours through
 * setLabels and hides every row, then runs showSequence, which reveals the window, the stats
 * panel, the score rows and the buttons in turn. setLabels must run before showStats, because it
 * sets stacksHit and the two active colours used to tint the stack icons. It also resets every
 * icon to the miss colour and the starting scale. When stacksHit reaches stacksForFire, the view
 * switches to the perfect colours and showStats activates stackPerfectParent; hideRows and hide
 * deactivate it again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Blitz21ScoreSummaryView : ScoreSummaryView
{
    public Color             stackColorHit2    = Colors.green();
    public Color             stackColorHit1    = Colors.green();
    public Color             stackColorPerfect2 = Colors.green();
    public Color             stackColorPerfect1 = Colors.green();
    public Color             stackColorMiss    = Colors.gray();
    public Color             stackPerfect      = Colors.yellowLt();
    /// <summary>
    /// Stack count at which the summary counts as perfect: 18 stacks gives the perfect colours and
    /// effect, while 17 gives the normal hit colours.
    /// </summary>
    private int              stacksForFire     = 18;
    /// <summary>
    /// Divisor for the icon colour gradient in showStats: icon index i is eased as i out of 19, so
    /// later icons blend further toward activeColor2.
    /// </summary>
    private int              stacksMax         = 19;

    public GameObject statsWindow;
    public GameObject scoreWindow;
    public GameObject clearRow;
    public GameObject discardRow;
    public GameObject streakRow;
    public GameObject stacksRow;
    public Text clearLabel;
    public Text discardLabel;
    public Text streakLabel;
    public Text stackLabel;
    public Text stackTitle;
    public Image[] stackIcons;

    /// <summary>
    /// Replaces the inherited animSpeed in showAnimated, so every fade and wait in this view scales
    /// from 0.25 seconds.
    /// </summary>
    private float customAnimSpeed = 0.25f;

    public float cardScaleTime = 1f;
    public Anims.Modes cardScaleMode = Anims.Modes.SpringLoose;
    public float cardScaleTimeFast = 0.7f;
    public Anims.Modes cardScaleModeFast = Anims.Modes.Spring;
    /// <summary>
    /// Icons are reset to this scale in setLabels and animated from it in showStats, so icons not
    /// yet reached stay at this scale.
    /// </summary>
    public Vector2 cardScaleStart = new Vector2(1f, 0.3f);
    public Vector2 cardScaleEnd   = Vector2.one;
    public Vector2 cardScaleEndFast   = Vector2.one;

    /// <summary>
    /// The two ends of the gradient across the hit icons; setLabels picks the perfect pair or the
    /// hit pair.
    /// </summary>
    private Color activeColor1;
    private Color activeColor2;

    public GameObject stackPerfectParent;

    /// <summary>
    /// Copied from the stacks argument in setLabels; showStats reads it to decide how many icons to
    /// tint and whether to show the perfect effect.
    /// </summary>
    private int stacksHit;

    protected override void hideRows()
    {
        base.hideRows();

        // Puts the popup back to full scale before the rows are hidden for a new showing.
        popupWindow.transform.localScale = Vector3.one;

        Tools.Hide(windowTitle);
        Tools.Hide(scoreWindow);
        Tools.Hide(statsWindow);
        Tools.Hide(clearRow);
        Tools.Hide(discardRow);
        Tools.Hide(streakRow);
        Tools.Hide(stacksRow);
        Tools.Hide(stackLabel);

        // Turned off here so a perfect effect from an earlier showing does not stay visible;
        // showStats turns it on only when it is earned.
        stackPerfectParent.Deactivate();
    }

    private void setLabels(int finalScore, int scoreFromTime, int highScore, int topScoreToday, int stacks, int clears, int discards, int streak)
    {
        // The hand score is the part of the final score not earned from time, e.g. a final score
        // of 5,000 with 1,200 from time shows 3,800.
        int handScore = finalScore - scoreFromTime;

        finalValue.text    = Formatter.commaSep(finalScore);
        timeValue.text     = Formatter.commaSep(scoreFromTime);
        scoreValue.text    = Formatter.commaSep(handScore);
        dayScoreValue.text = Formatter.commaSep(topScoreToday);
        highScoreValue.text = Formatter.commaSep(highScore);

        clearLabel.text   = Formatter.commaSep(clears);
        discardLabel.text = Formatter.commaSep(discards);
        streakLabel.text  = Formatter.commaSep(streak);
        stackLabel.text   = Formatter.commaSep(stacks);
        stacksHit         = stacks;

        // At or above the threshold, the stack title and count turn to the perfect colour and the
        // icon gradient uses the perfect pair; otherwise they use the second hit colour.
        if(stacksHit >= stacksForFire)
        {
            stackTitle.color = stackPerfect;
            stackLabel.color = stackPerfect;

            activeColor1 = stackColorPerfect1;
            activeColor2 = stackColorPerfect2;
        }
        else
        {
            stackTitle.color = stackColorHit2;
            stackLabel.color = stackColorHit2;

            activeColor1 = stackColorHit1;
            activeColor2 = stackColorHit2;
        }

        // Every icon starts as a miss at the starting scale; showStats recolours only the first
        // stacksHit icons, so the rest keep the miss colour.
        for(int i=0; i<stackIcons.Length; i++)
        {
            stackIcons[i].color = stackColorMiss;
            stackIcons[i].transform.localScale = cardScaleStart;
        }
    }

    public IEnumerator showWindow()
    {
        yield return Anims.fadeIn(background, animSpeed, 0, Anims.Modes.EaseInOut);
        yield return Anims.fadeIn(windowTitle, animSpeed, 0, Anims.Modes.EaseInOut);
    }

    /// <summary>
    /// Each row fades its label at once and its value a third of animSpeed later, then waits 1.5 ×
    /// animSpeed before the next row starts.
    /// </summary>
    public IEnumerator showScores(bool newToday, bool newHigh)
    {
        yield return Anims.fadeIn(scoreWindow, animSpeed, 0, Anims.Modes.EaseInOut);


        audioModel.Play(audioModel.scoreRow);
        StartCoroutine(Anims.fadeIn(scoreLabel, animSpeed, 0, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.fadeIn(scoreValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(animSpeed * 1.5f);

        // The cards row is optional and is skipped, with no wait, when cardsValue is not assigned.
        if(cardsValue != null)
        {
            audioModel.Play(audioModel.bonusRow);
            StartCoroutine(Anims.fadeIn(cardsLabel, animSpeed, 0, Anims.Modes.EaseInOut));
            StartCoroutine(Anims.fadeIn(cardsValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

            yield return new WaitForSeconds(animSpeed * 1.5f);
        }

        audioModel.Play(audioModel.bonusRow);
        StartCoroutine(Anims.fadeIn(timeLabel, animSpeed, 0, Anims.Modes.EaseInOut));
        // The separator sound and slide start from the time value's fade-completion callback, so
        // they follow the time row.
        StartCoroutine(Anims.fadeIn(timeValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut, 
            () =>
            {
                audioModel.Play(audioModel.separatorRow);
                StartCoroutine(Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed, 0, Anims.Modes.EaseOut));
            }));

        yield return new WaitForSeconds(animSpeed * 1.5f);

        // Shows the separator right after its slide starts, before the final score row appears.
        finalSeparator.color = Colors.alpha(finalSeparator.color, 1);

        yield return new WaitForSeconds(animSpeed);

        audioModel.Play(audioModel.finalScoreRow);
        StartCoroutine(Anims.fadeIn(finalLabel, animSpeed, 0, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.fadeIn(finalValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(animSpeed * 1.5f);

        // The day-score row appears only when its label exists; a new best today gets the light
        // yellow tint, the new-best sound and a "new" marker fading in after two-thirds of
        // animSpeed, while other results get the gray tint.
        if(dayScoreLabel != null)
        {
            if(newToday)
            {
                dayScoreLabel.color = Colors.yellowLt(0);
                dayScoreValue.color = Colors.yellowLt(0);
                dayScoreNew.color = Colors.yellowLt(0);
                StartCoroutine(Anims.fadeIn(dayScoreNew, animSpeed, animSpeed * 0.666f, Anims.Modes.EaseInOut));

                audioModel.Play(audioModel.highScoreRowNewHigh);
            }
            else
            {
                dayScoreLabel.color = Colors.grayVeryLight(0);
                dayScoreValue.color = Colors.grayVeryLight(0);
                dayScoreNew.color = Colors.grayVeryLight(0);

                audioModel.Play(audioModel.highScoreRow);
            }

            StartCoroutine(Anims.fadeIn(dayScoreLabel, animSpeed, 0, Anims.Modes.EaseInOut));
            StartCoroutine(Anims.fadeIn(dayScoreValue, animSpeed, animSpeed * 0.333f , Anims.Modes.EaseInOut));

            yield return new WaitForSeconds(animSpeed * 1.5f);
        }

        // Same pattern as the day-score row, but the high-score row is always shown.
        if(newHigh)
        {
            highScoreLabel.color = Colors.yellowLt(0);
            highScoreValue.color = Colors.yellowLt(0);
            highScoreNew.color = Colors.yellowLt(0);
            StartCoroutine(Anims.fadeIn(highScoreNew, animSpeed, animSpeed * 0.666f, Anims.Modes.EaseInOut));

            audioModel.Play(audioModel.highScoreRowNewHigh);
        }
        else
        {
            highScoreLabel.color = Colors.grayVeryLight(0);
            highScoreValue.color = Colors.grayVeryLight(0);
            highScoreNew.color = Colors.grayVeryLight(0);

            audioModel.Play(audioModel.highScoreRow);
        }

        StartCoroutine(Anims.fadeIn(highScoreLabel, animSpeed, 0, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.fadeIn(highScoreValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(animSpeed * 1.5f);
    }

    /// <summary>
    /// Only buttons that exist and are active in the hierarchy fade in; they fade together, and
    /// startFuses(0) runs before the final wait of one animSpeed.
    /// </summary>
    public IEnumerator showButtons()
    {
        if(submitBtn != null && submitBtn.gameObject.activeInHierarchy)
        {
            StartCoroutine(Anims.fadeIn(submitBtn.gameObject,     animSpeed, 0, Anims.Modes.EaseInOut));
        }

        if(restartBtn != null && restartBtn.gameObject.activeInHierarchy)
        {
            StartCoroutine(Anims.fadeIn(restartBtn.gameObject,     animSpeed, 0, Anims.Modes.EaseInOut));
        }

        if(quitBtn != null && quitBtn.gameObject.activeInHierarchy)
        {
            StartCoroutine(Anims.fadeIn(quitBtn.gameObject,     animSpeed, 0, Anims.Modes.EaseInOut));
        }

        startFuses(0);
        yield return new WaitForSeconds(animSpeed);
    }

    public IEnumerator showStats()
    {
        // The three stat rows are awaited one after another, each over two-thirds of animSpeed,
        // with a tick sound before each.
        yield return Anims.fadeIn(statsWindow, animSpeed, 0, Anims.Modes.EaseInOut);

        audioModel.Play(audioModel.scoreRow);
        yield return Anims.fadeIn(clearRow, animSpeed * 0.666f, 0, Anims.Modes.EaseInOut);

        audioModel.Play(audioModel.scoreRow);
        yield return Anims.fadeIn(discardRow, animSpeed * 0.666f, 0, Anims.Modes.EaseInOut);

        audioModel.Play(audioModel.scoreRow);
        yield return Anims.fadeIn(streakRow, animSpeed * 0.666f, 0, Anims.Modes.EaseInOut);

        // Not awaited, so the stacks row fades in while the icons below start filling.
        StartCoroutine(Anims.fadeIn(stacksRow, animSpeed * 0.666f, 0, Anims.Modes.EaseInOut));

        WaitForSeconds stacKWait = new WaitForSeconds(0.05f);

        // Clamped so a stack count above the number of icons cannot index past the array, e.g. 25
        // stacks with 19 icons fills all 19.
        int maxIndex = Mathf.Min(stacksHit, stackIcons.Length);

        for(int i=0; i<maxIndex; i++)
        {
            // 0.05 s between hit icons, so 18 stacks take about 0.9 s to fill.
            yield return stacKWait;

            // The index is eased against stacksMax and then eased again, and the result is the
            // blend position between activeColor1 and activeColor2 for this icon.
            float pct = Anims.getPct(Anims.getPct(i, stacksMax, Anims.Modes.EaseOut), 1.0f, Anims.Modes.EaseIn);

            stackIcons[i].color = Color.Lerp(activeColor1, activeColor2, pct);

            audioModel.Play(audioModel.scoreTick);

            StartCoroutine(Anims.scale2(stackIcons[i].transform, cardScaleStart, cardScaleEnd, cardScaleTime, 0f, cardScaleMode));
        }

        // fill the rest in super quick
        for(int i=maxIndex; i<stackIcons.Length; i++)
        {
            // One frame per remaining icon; these keep the miss colour and use the fast scale
            // time, mode and end scale.
            yield return null;

            StartCoroutine(Anims.scale2(stackIcons[i].transform, cardScaleStart, cardScaleEndFast, cardScaleTimeFast, 0, cardScaleModeFast));
        }

        // Uses the same threshold as setLabels, so the perfect effect appears only when the
        // colours were switched to the perfect set.
        if(stacksHit >= stacksForFire)
        {
            stackPerfectParent.Activate();

            audioModel.Play(audioModel.highScoreRowNewHigh);
        }
        else
        {
            audioModel.Play(audioModel.scoreRow);
        }

        // The stack count springs up from zero scale while the awaited fade brings it in.
        StartCoroutine(Anims.scale(stackLabel.transform, 0, 1, 0.7f, 0, Anims.Modes.Spring));

        yield return Anims.fadeIn(stackLabel, animSpeed, 0, Anims.Modes.EaseInOut);
    }

    /// <summary>
    /// Order matters: setLabels fills the texts and colours, hideRows hides the rows, and animSpeed
    /// is set before showSequence starts. The comparisons use &gt;=, so equalling a record counts
    /// as new, e.g. a final score of 5,000 against a high score of 5,000 sets newHigh.
    /// </summary>
    public void showAnimated(IGameControllerDelegate del, ScoreSummaryView.EndGameReason reason, int finalScore, int scoreFromTime, int highScore, int topScoreToday, int stacks, int clears, int discards, int streak)
    {
        isVisible = true;
        
        gameDelegate = del;
        setupButton();
        
        setTitle(reason);
        setLabels(finalScore, scoreFromTime, highScore, topScoreToday, stacks, clears, discards, streak);

        hideRows();

        animSpeed = customAnimSpeed;

        StartCoroutine(showSequence(finalScore >= topScoreToday, finalScore >= highScore));
    }

    /// <summary>
    /// Each stage is awaited in full, so the stats and stack icons finish before the score rows
    /// begin.
    /// </summary>
    private IEnumerator showSequence(bool newToday, bool newHigh)
    {
        yield return showWindow();
        yield return showStats();
        yield return showScores(newToday, newHigh);
        yield return showButtons();
    }

    public override void hide(bool animated)
    {
        // Checked for null here, unlike in hideRows, before the base hide runs.
        if(stackPerfectParent != null)
        {
            stackPerfectParent.Deactivate();
        }

        base.hide(animated);
    }
}
