/*
 * Poker end-of-game summary built on a shared score summary view, adding a stats window of
 * per-hand rows and a best-hand panel. showAnimated fills every label, hides all rows, sets the
 * animation speed and starts showSequence. That sequence reveals the background and title, then
 * the hand stats (only for a positive final score), then the best hand, then the score rows one by
 * one with sounds, and finally the buttons. Each stage is awaited before the next begins. The
 * labels, audioModel, animSpeed and buttons used here are inherited members.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PokerScoreSummaryView : ScoreSummaryView {
    public GameObject statsWindow;
    public GameObject scoreWindow;
    
    public Transform scoreParent;

    public GameObject[] handViewRows;
    public PokerSummaryHandView[] handViews;

    public PokerSummaryBestHandView bestHandView;
    
    /// <summary>
    /// Adds the poker-specific parts to the base hiding and resets the popup scale to one before a
    /// new reveal.
    /// </summary>
    protected override void hideRows() {
        base.hideRows();

        popupWindow.transform.localScale = Vector3.one;
        
        windowTitle.Hide();
        scoreWindow.Hide();
        statsWindow.Hide();
        
        bestHandView.gameObject.Hide();
        
        for (int i = 0; i < handViewRows.Length; i++) {
            handViewRows[i].Hide();
        }
    }

    /// <summary>
    /// The middle score row shows finalScore minus scoreFromTime; a final score of 12,500 with
    /// 2,000 from time shows 10,500. The hand views are filled in reverse, so view 0 gets the last
    /// score and the last count. Both arrays are counted from their own ends, so they stay paired
    /// only if they have the same length. handViews and handScores must each be at least as long as
    /// handCounts.
    /// </summary>
    void setLabels(int finalScore, int scoreFromTime, int highScore, int topScoreToday, float[] handScores, int[] handCounts) {
        var extraPoints = finalScore - scoreFromTime;
        
        finalValue.text = Formatter.commaSep(finalScore);
        timeValue.text = Formatter.commaSep(scoreFromTime);
        scoreValue.text = Formatter.commaSep(extraPoints);
        
        dayScoreValue.text = Formatter.commaSep(topScoreToday);

        highScoreValue.text = Formatter.commaSep(highScore);
        
        for (int i = 0; i < handCounts.Length; i++) {
            int row = handScores.Length - (i+1);
            
            handViews[i].setLabels(handScores[row], handCounts[handCounts.Length - (i+1)]);
        }
    }

    public IEnumerator showWindow() {
        yield return Anims.fadeIn(background, animSpeed);
        yield return Anims.fadeIn(windowTitle, animSpeed);
    }
    
    /// <summary>
    /// Each row plays a sound, fades in its label and then its value a third of animSpeed later,
    /// and waits 1.5 times animSpeed before the next row. The cards row appears only when
    /// cardsValue is assigned.
    /// </summary>
    public IEnumerator showScores(bool newToday, bool newHigh) {
        yield return Anims.fadeIn(scoreWindow, animSpeed);
        
        audioModel.Play(audioModel.scoreRow);
        StartCoroutine(Anims.fadeIn(scoreLabel, animSpeed));
        StartCoroutine(Anims.fadeIn(scoreValue, animSpeed, animSpeed * 0.333f));
        
        yield return new WaitForSeconds(animSpeed * 1.5f);

        if (cardsValue != null) {
            audioModel.Play(audioModel.bonusRow);
            StartCoroutine(Anims.fadeIn(cardsLabel, animSpeed));
            StartCoroutine(Anims.fadeIn(cardsValue, animSpeed, animSpeed * 0.333f));
            
            yield return new WaitForSeconds(animSpeed * 1.5f);
        }
        
        audioModel.Play(audioModel.bonusRow);
        StartCoroutine(Anims.fadeIn(timeLabel, animSpeed));
        // The separator slides in from the completion callback of the time value's fade, so it
        // follows that row.
        StartCoroutine(Anims.fadeIn(timeValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut, () => {
            audioModel.Play(audioModel.separatorRow);
            StartCoroutine(Anims.slideIn(finalSeparator as Graphic, Anims.SlideDir.Left, animSpeed));
        }));

        yield return new WaitForSeconds(animSpeed * 1.5f);

        // Once the separator has slid in, its alpha is set to full before the final score row
        // appears.
        var color = finalSeparator.color;
        color.a = 1;
        finalSeparator.color = color;

        yield return new WaitForSeconds(animSpeed);

        audioModel.Play(audioModel.finalScoreRow);
        StartCoroutine(Anims.fadeIn(finalLabel, animSpeed));
        StartCoroutine(Anims.fadeIn(finalValue, animSpeed, animSpeed * 0.333f));

        yield return new WaitForSeconds(animSpeed * 1.5f);

        // The day-score row is optional. A new best colours the row yellow and fades in its "new"
        // marker two thirds of animSpeed later. Otherwise the row is grey and the marker gets no
        // fade-in.
        if (dayScoreLabel != null) {
            if (newToday) {
                dayScoreLabel.color = Colors.yellowLt(0);
                dayScoreValue.color = Colors.yellowLt(0);
                dayScoreNew.color = Colors.yellowLt(0);

                StartCoroutine(Anims.fadeIn(dayScoreNew, animSpeed, 0.666f * animSpeed));

                audioModel.Play(audioModel.highScoreRowNewHigh);
            }
            else {
                dayScoreLabel.color = Colors.grayVeryLight(0);
                dayScoreValue.color = Colors.grayVeryLight(0);
                dayScoreNew.color = Colors.grayVeryLight(0);
                
                audioModel.Play(audioModel.highScoreRow);
            }
        
            StartCoroutine(Anims.fadeIn(dayScoreLabel, animSpeed));
            StartCoroutine(Anims.fadeIn(dayScoreValue, animSpeed, animSpeed * 0.333f));
            
            yield return new WaitForSeconds(animSpeed * 1.5f);
        }
        
        // Same scheme as the day row, but the all-time row is always shown.
        if (newHigh) {
            highScoreLabel.color = Colors.yellowLt(0);
            highScoreValue.color = Colors.yellowLt(0);
            highScoreNew.color = Colors.yellowLt(0);

            StartCoroutine(Anims.fadeIn(highScoreNew, animSpeed, 0.666f * animSpeed));
            
            audioModel.Play(audioModel.highScoreRowNewHigh);
        } 
        else {
            highScoreLabel.color = Colors.grayVeryLight(0);
            highScoreValue.color = Colors.grayVeryLight(0);
            highScoreNew.color = Colors.grayVeryLight(0);
            
            audioModel.Play(audioModel.highScoreRow);
        }
        
        StartCoroutine(Anims.fadeIn(highScoreLabel,  animSpeed));
        StartCoroutine(Anims.fadeIn(highScoreValue, animSpeed, animSpeed * 0.333f));

        yield return new WaitForSeconds(animSpeed * 1.5f);
    }
    
    public IEnumerator showButtons() {
        // Each button fades in only if it is assigned and active in the hierarchy. startFuses is
        // called without waiting for these fades to finish.
        if (submitBtn != null && submitBtn.gameObject.activeInHierarchy) {
            StartCoroutine(Anims.fadeIn(submitBtn.gameObject, animSpeed));
        }
        
        if (restartBtn != null && restartBtn.gameObject.activeInHierarchy) {
            StartCoroutine(Anims.fadeIn(restartBtn.gameObject, animSpeed));
        }

        if (quitBtn != null && quitBtn.gameObject.activeInHierarchy) {
            StartCoroutine(Anims.fadeIn(quitBtn.gameObject, animSpeed));
        }
        
        startFuses();
        
        yield return new WaitForSeconds(animSpeed);
    }

    /// <summary>
    /// Walks the rows from last to first and skips any view whose shouldShow is false. Each shown
    /// row plays the chip-stack sound with its chip count, fades in, awaits the view's own show,
    /// and then pauses 0.1 s. A single WaitForSeconds is reused for every pause. handViews must be
    /// at least as long as handViewRows.
    /// </summary>
    public IEnumerator showStats() {
        yield return Anims.fadeIn(statsWindow, animSpeed);

        var stackWait = new WaitForSeconds(0.1f);
        for (int i = handViewRows.Length - 1; i >= 0; i--) {
            if (handViews[i].shouldShow()) {
                audioModel.Play(audioModel.chipStacks, handViews[i].numChips());
                StartCoroutine(Anims.fadeIn(handViewRows[i], 0.1f));
                yield return handViews[i].show();
            
                yield return stackWait;
            }
        }
    }

    /// <summary>
    /// showAnimated replaces the inherited animSpeed with this value, so every delay follows from
    /// it; 0.25 spaces the score rows 0.375 s apart.
    /// </summary>
    float customAnimSpeed = 0.25f;
    
    /// <summary>
    /// Passes all nine values straight to the best-hand panel.
    /// </summary>
    public void setBestHand(List<Card> handGame, List<Card> handToday, List<Card> handAlltime, int scoreGame, int scoreToday, int scoreAlltime, PokerGameSession.HandType handTypeGame, PokerGameSession.HandType handTypeToday, PokerGameSession.HandType handTypeAlltime) {
        bestHandView.setBestHand(handGame, handToday, handAlltime, scoreGame, scoreToday, scoreAlltime, handTypeGame, handTypeToday, handTypeAlltime);
    }

    public void showAnimated(IGameControllerDelegate del, EndGameReason reason, int finalScore, int scoreFromTime, int highScore, int topScoreToday, float[] handScores, int[] handCounts) {
        this.isVisible = true;
        this.gameDelegate = del;
        
        setupButton();

        setTitle(reason);
        setLabels(finalScore, scoreFromTime, highScore, topScoreToday, handScores, handCounts);
        
        // Runs after the labels are filled, so the text is in place but hidden when the reveal
        // begins.
        hideRows();
        
        animSpeed = customAnimSpeed;

        // Stats are shown only for a score above zero. Both "new" checks use >=, so equalling a
        // stored score counts; a final score of 900 against a high score of 900 gives newHigh
        // true.
        bool shouldShowStats = finalScore > 0;
        bool newToday = finalScore >= topScoreToday;
        bool newHigh = finalScore >= highScore;

        StartCoroutine(showSequence(shouldShowStats, newToday, newHigh));
    }
    
    IEnumerator showSequence(bool shouldShowStats, bool newToday, bool newHigh) {
        // The stats window is deactivated when there are no stats, so it stays out of the reveal.
        if (shouldShowStats) {
            statsWindow.Activate();
        }
        else {
            statsWindow.Deactivate();
        }
        
        yield return showWindow();
        
        if (shouldShowStats) {
            yield return showStats();
        }
        
        // show best hand
        bestHandView.setAudioModel(audioModel);
        yield return bestHandView.show();
        
        yield return showScores(newToday, newHigh);

        // finish showing
        
        yield return showButtons();
    }
}
