/*
 * Shows the end-of-game score popup and handles its buttons. `show` stores the delegate, picks
 * which buttons are active from the multiplayer state, sets the title from the end reason, and
 * then starts `showFull`. `showFull` fills in every score text, then reveals the rows one at a
 * time with sounds and timed waits, and finally starts the button fuses. `saveGame`, `newGame` and
 * `exitGame` act only while `isVisible` is set; each clears it, stops running coroutines and
 * animates the popup away before handing off to the delegate or the scene loader.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using TMPro;

public class ScoreSummaryView: MonoBehaviour {
	/// <summary>
	/// Set by `show` and called by `saveGame` and `newGame`; both null-check it, so the popup still
	/// closes without one.
	/// </summary>
	public IGameControllerDelegate gameDelegate;

    /// <summary>
    /// `setTitle` gives its own text only to Timeout, NoMoves and Complete; Unknown and Manual both
    /// fall through to "Game Over".
    /// </summary>
    public enum EndGameReason {
        Unknown = 0,
        Timeout,
        NoMoves,
        Manual,
        Complete
    }

    [FoldoutGroup("Refs")]
    public SummaryAudioModel audioModel;
 
    [FoldoutGroup("Refs")]
    [Title("Windows")]
	public GameObject background;

    [FoldoutGroup("Refs")]
	public GameObject popupWindow;

    [FoldoutGroup("Refs")]
    public TMP_Text windowTitle;


    [FoldoutGroup("Refs")]
    [Title("Base Score")]
	public TMP_Text scoreValue;

    [FoldoutGroup("Refs")]
	public TMP_Text scoreLabel;


    [FoldoutGroup("Refs")]
    [Title("Time Bonus")]
    public TMP_Text timeValue;

    [FoldoutGroup("Refs")]
    public TMP_Text timeLabel;

    [FoldoutGroup("Refs")]
    public TMP_Text timeSubtext;


    [FoldoutGroup("Refs")]
    [Title("Card Score")]
    public TMP_Text cardsValue;

    [FoldoutGroup("Refs")]
    public TMP_Text cardsLabel;


    [FoldoutGroup("Refs")]
    [Title("Final Score")]
    public Image finalSeparator;

    [FoldoutGroup("Refs")]
    public TMP_Text finalValue;

    [FoldoutGroup("Refs")]
    public TMP_Text finalLabel;

    [FoldoutGroup("Refs")]
    public TMP_Text finalSubtext;


    [FoldoutGroup("Refs")]
    [Title("High Today")]
    public TMP_Text dayScoreValue;

    [FoldoutGroup("Refs")]
    public TMP_Text dayScoreLabel;

    [FoldoutGroup("Refs")]
    public TMP_Text dayScoreNew;


    [FoldoutGroup("Refs")]
    [Title("High Score")]
    public TMP_Text highScoreValue;

    [FoldoutGroup("Refs")]
    public TMP_Text highScoreLabel;

    [FoldoutGroup("Refs")]
    public TMP_Text highScoreNew;


    [FoldoutGroup("Refs")]
    [Title("Buttons")]
    public Button submitBtn;

    [FoldoutGroup("Refs")]
    public Button quitBtn;

    [FoldoutGroup("Refs")]
    public Button restartBtn;

    [FoldoutGroup("Settings")]
    public bool showStages = true;

    [FoldoutGroup("Settings")]
    public bool showFinalSubtext;

    /// <summary>
    /// Set by `show` and cleared by the button handlers before they hide the popup, so a second tap
    /// during the hide animation returns early. `hide` itself leaves it unchanged.
    /// </summary>
    protected bool isVisible;

    //----------------------------------------------
    protected void setupButton() {
        // In a running multiplayer match only submit is offered; otherwise restart and quit are.
        // Every button reference is optional. This must run before `showFull`, whose fade-ins and
        // fuse lookup only touch buttons that are active.
        if (MultiplayerModel.IsMatchInProgress()) {
            if (submitBtn != null) {
                submitBtn.gameObject.SetActive(true);
            }

            if (restartBtn != null) {
                restartBtn.gameObject.SetActive(false);
            }

            if (quitBtn != null) {
                quitBtn.gameObject.SetActive(false);
            }
        } else {
            if (submitBtn != null) {
                submitBtn.gameObject.SetActive(false);
            }

            if (restartBtn != null) {
                restartBtn.gameObject.SetActive(true);
            }

            if (quitBtn != null) {
                quitBtn.gameObject.SetActive(true);
            }
        }
    }

    //----------------------------------------------
    protected void startFuses(float delay = 0) {
        // With Unity's default arguments, `GetComponentsInChildren` skips inactive objects, so
        // fuses on buttons hidden by `setupButton` never start.
        ButtonFuse[] buttons = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (buttons.Length > 0) {
            foreach(ButtonFuse fuse in buttons) {
                // Fuses without a `Button` on the same object are skipped. For the rest, an
                // expiring fuse invokes the button's `onClick`, acting as a click.
                Button btn = fuse.gameObject.GetComponent<Button>();
                if (btn != null) {
                    fuse.startFuse(delay, () => {
                        btn.onClick.Invoke();
                    });
                }
            }
        }
    }

    //----------------------------------------------
    protected void stopFuses() {
        // Called first in `hide` so that no fuse can fire a click while the popup is leaving.
        ButtonFuse[] buttons = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (buttons.Length > 0) {
            foreach(ButtonFuse fuse in buttons) {
                fuse.stopFuse();
            }
        }
    }


    //----------------------------------------------
    protected void setTitle(EndGameReason reason) {
        // Each matched case returns early, so the final assignment only applies to reasons not
        // listed here.
        switch(reason) {
            case EndGameReason.Timeout:
                windowTitle.text = "Time's Up";
                return;
            case EndGameReason.NoMoves:
                windowTitle.text = "Out of Moves";
                return;
            case EndGameReason.Complete:
                windowTitle.text = "Game Complete";
                return;
        }

        windowTitle.text = "Game Over";
    }


    //----------------------------------------------
    protected virtual void hideRows() {
        //STop to hide so it animates cleanly
        Tools.Hide(scoreLabel);
        Tools.Hide(scoreValue);

        Tools.Hide(cardsLabel);
        Tools.Hide(cardsValue);

        Tools.Hide(timeLabel);
        Tools.Hide(timeValue);
        Tools.Hide(timeSubtext);

        Tools.Hide(finalSeparator);
        Tools.Hide(finalLabel);
        Tools.Hide(finalValue);
        Tools.Hide(finalSubtext);

        Tools.Hide(dayScoreNew);
        Tools.Hide(dayScoreLabel);
        Tools.Hide(dayScoreValue);

        Tools.Hide(highScoreLabel);
        Tools.Hide(highScoreValue);
        Tools.Hide(highScoreNew);

        // The three buttons are optional and null-checked; the label and value fields are used
        // without checks.
        if (submitBtn != null) {
            Tools.Hide(submitBtn.gameObject);
        }

        if (restartBtn != null) {
            Tools.Hide(restartBtn.gameObject);
        }

        if (quitBtn != null) {
            Tools.Hide(quitBtn.gameObject);
        }
    }


    //----------------------------------------------
    protected float springSpeed = 0.8f; 
    /// <summary>
    /// `springSpeed` is the popup's spring scale-in time and `animSpeed` the fade length that paces
    /// every row. With these values, the opening wait is 0.3 × 0.5 + 0.8 = 0.95 s and each row
    /// waits 0.3 × 1.5 = 0.45 s.
    /// </summary>
    protected float animSpeed = 0.3f;

	public IEnumerator showFull(int finalScore, int scoreFromTime, int bonusCardScore = 0, int highScore = 0, int topScoreToday = 0) {
		//Make sure we're starting hidden
		hideRows();
		
		// The base row is the remainder after the time bonus and, only when a cards row exists,
		// the card bonus. For example, final 5,000, time 1,200 and bonus 300 give a base of 3,500.
		// Without `cardsValue`, the base shows 3,800 and the bonus appears nowhere.
		int scoreFromCards = finalScore - scoreFromTime;
		if (cardsValue != null) {
            scoreFromCards -= bonusCardScore;
			cardsValue.text = Formatter.commaSep(bonusCardScore);
		}
		finalValue.text = Formatter.commaSep(finalScore);
		timeValue.text = Formatter.commaSep(scoreFromTime);
		scoreValue.text = Formatter.commaSep(scoreFromCards);
		dayScoreValue.text = Formatter.commaSep(topScoreToday);
		highScoreValue.text = Formatter.commaSep(highScore);

		//base info
		float delay = 0;

		// `delay` stays 0 throughout, so the buttons fade in and the fuses start with no extra
		// offset.
		StartCoroutine(Anims.fadeIn(background, animSpeed));
		
		StartCoroutine(Anims.fadeIn(popupWindow, animSpeed));
		StartCoroutine(Anims.scale(popupWindow.transform, 0.3f, 1.0f, springSpeed, 0, Anims.Modes.SpringTight));
		// This waits until the popup has finished springing in before the first row appears.
		yield return new WaitForSeconds(animSpeed * 0.5f + springSpeed);

		audioModel.Play(audioModel.scoreRow);
		StartCoroutine(Anims.fadeIn(scoreLabel, animSpeed));
		// The value starts 0.1 s (a third of `animSpeed`) after its label, staggering each pair.
		StartCoroutine(Anims.fadeIn(scoreValue, animSpeed, animSpeed * 0.333f));
		yield return new WaitForSeconds(animSpeed * 1.5f);

		//card bonus
		if (cardsValue != null) {
			// The cards row only appears when its value text is assigned, matching the subtraction
			// above.
			audioModel.Play(audioModel.bonusRow);
			StartCoroutine(Anims.fadeIn(cardsLabel, animSpeed));
			StartCoroutine(Anims.fadeIn(cardsValue, animSpeed, animSpeed * 0.333f));
			yield return new WaitForSeconds(animSpeed * 1.5f);
		}

		//time bonus (always show)
		audioModel.Play(audioModel.bonusRow);
		StartCoroutine(Anims.fadeIn(timeLabel, animSpeed));
		// The completion callback slides the separator on only after the time value has finished
		// fading in.
		StartCoroutine(Anims.fadeIn(timeValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut, () => {
			//separator should slide on at the end - it's a follow-up to the bonus row
			audioModel.Play(audioModel.separatorRow);
			StartCoroutine(Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed));
		}));
		yield return new WaitForSeconds(animSpeed * 1.5f);

		// Sets the separator's alpha to full right after the time row's wait, which the slide
		// started in the callback above may overlap.
		finalSeparator.color = Colors.alpha(finalSeparator.color, 1);
		// This extra pause separates the separator from the final score row.
		yield return new WaitForSeconds(animSpeed);
		
		//final score
		audioModel.Play(audioModel.finalScoreRow);
		StartCoroutine(Anims.fadeIn(finalLabel, animSpeed));
		StartCoroutine(Anims.fadeIn(finalValue, animSpeed, animSpeed * 0.333f));
		yield return new WaitForSeconds(animSpeed * 1.5f);



		//daily score
		if (dayScoreLabel != null) {
			// A tie counts as a new daily high; a final of 4,000 against 4,000 today gets the
			// yellow tint and the "new" badge. Colours are set before the fades so the tint shows
			// as the row appears. Otherwise the badge stays hidden from `hideRows`. The whole
			// daily row is skipped when its label is unassigned.
			if (finalScore >= topScoreToday) {
				//new daily high!
				dayScoreLabel.color = Colors.yellowLt(0);
				dayScoreValue.color = Colors.yellowLt(0);
				dayScoreNew.color = Colors.yellowLt(0);
				StartCoroutine(Anims.fadeIn(dayScoreNew, animSpeed, animSpeed * 0.666f));
				audioModel.Play(audioModel.highScoreRowNewHigh);
			} else {
				dayScoreLabel.color = Colors.grayVeryLight(0);
				dayScoreValue.color = Colors.grayVeryLight(0);
				dayScoreNew.color = Colors.grayVeryLight(0);
				audioModel.Play(audioModel.highScoreRow);
			}

			StartCoroutine(Anims.fadeIn(dayScoreLabel, animSpeed));
			StartCoroutine(Anims.fadeIn(dayScoreValue, animSpeed, animSpeed * 0.333f));
			yield return new WaitForSeconds(animSpeed * 1.5f);
		}

		//High Score
		if (finalScore >= highScore) {
			//new high score!
			highScoreLabel.color = Colors.yellowLt(0);
			// The same `>=` rule applies here. Because `highScore` defaults to 0, any non-negative
			// final counts as a new high score when no value is passed.
			highScoreValue.color = Colors.yellowLt(0);
			highScoreNew.color = Colors.yellowLt(0);
			StartCoroutine(Anims.fadeIn(highScoreNew, animSpeed, animSpeed * 0.666f));	
			audioModel.Play(audioModel.highScoreRowNewHigh);		
		} else {
			highScoreLabel.color = Colors.grayVeryLight(0);
			highScoreValue.color = Colors.grayVeryLight(0);
			highScoreNew.color = Colors.grayVeryLight(0);
			audioModel.Play(audioModel.highScoreRow);
		}

		StartCoroutine(Anims.fadeIn(highScoreLabel, animSpeed));
		StartCoroutine(Anims.fadeIn(highScoreValue, animSpeed, animSpeed * 0.333f));
		yield return new WaitForSeconds(animSpeed * 1.5f);

        //IN MULTIPLAYER, this is "submit score"
		if (submitBtn != null && submitBtn.gameObject.activeInHierarchy) {			
			// `activeInHierarchy` limits the fade-ins to the buttons that `setupButton` enabled.
			StartCoroutine(Anims.fadeIn(submitBtn.gameObject, animSpeed, delay));
		}

		if (restartBtn != null && restartBtn.gameObject.activeInHierarchy) {			
			StartCoroutine(Anims.fadeIn(restartBtn.gameObject, animSpeed, delay));
		}

		if (quitBtn != null && quitBtn.gameObject.activeInHierarchy) {			
			StartCoroutine(Anims.fadeIn(quitBtn.gameObject, animSpeed, delay));
		}

        //trigger button animation (current game state),
        //such as start pulsing
        this.startFuses(delay);
	}


    //-------------------------------------------------------
    // Public Interface
    //-------------------------------------------------------
	public virtual void show(IGameControllerDelegate del, EndGameReason reason, int finalScore, int scoreFromTime, int bonusCardScore = 0, int highScore = 0, int topScoreToday = 0) {
		// The title and button set are applied at once, while the rows animate over several
		// seconds inside `showFull`.
		isVisible = true;
		this.gameDelegate = del;
        this.setupButton();
		this.setTitle(reason);

		StartCoroutine(showFull(finalScore, scoreFromTime, bonusCardScore, highScore, topScoreToday));
	}

	//hide
	public virtual void hide(bool animated) {
        // The animated path scales the window down over 0.33 s and then deactivates it; it does
        // not stop coroutines already running. The immediate path stops them all first.
        this.stopFuses();
		if (animated) {
			//animate it off screen
			StartCoroutine(Anims.fadeOut(background, animSpeed));
			StartCoroutine(Anims.scale(popupWindow.transform, 1.0f, 0.3f, animSpeed * 1.1f, 0, Anims.Modes.EaseIn, () => {
				this.gameObject.SetActive(false);
			}));
		} else {
			StopAllCoroutines();
			this.gameObject.SetActive(false); 
		}
	}

    //-------------------------------------------------------
	//suspend game
    public void saveGame() {
		// This guard makes repeated taps harmless once the popup has started closing.
		if (!isVisible) {
			//don't reactivate for save game
			return;
		}

		isVisible = false;
		// Stopping coroutines halts the remaining `showFull` steps before `hide` starts its own
		// fade and scale coroutines.
		StopAllCoroutines();
        this.hide(true);
        if (this.gameDelegate != null) {
            this.gameDelegate.saveGame();
        }
    }

    //-------------------------------------------------------
	//new game
    public void newGame() {
		// Same guard and stop-then-hide order as `saveGame`, but ends by asking the delegate for a
		// new game.
		if (!isVisible) {
			//don't reactivate for new game
			return;
		}
		
		isVisible = false;
		StopAllCoroutines();
        this.hide(true);
        if (this.gameDelegate != null) {
            this.gameDelegate.startNewGame();
        }
    }

    //-------------------------------------------------------
	//exit game
    public void exitGame() {
		if (!isVisible) {
			//don't reactivate for exit game
			return;
		}
		
		isVisible = false;
		StopAllCoroutines();
        this.hide(true);
        // Unlike the other handlers, this leaves through a scene load to the home scene instead of
        // the delegate.
        TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black(1));
    }
}
