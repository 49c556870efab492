/*
 * Drives the end-of-game score popup for a cribbage session. showAnimated fills every label from
 * the session and scores, sets the title, hides all rows, then starts a single coroutine chain.
 * That chain switches the stats window on or off, fades in the background and title, and may play
 * the stats panel with its progress bar. It then reveals the score, bonus, time, separator, final,
 * daily-best and best rows with sounds, and ends by fading in the buttons. setLabels must run
 * before showStats because it stores progressMax and activeFire, which the bar fill and the fire
 * effect read later.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Sirenix.OdinInspector;

public class CribbageScoreSummaryView : ScoreSummaryView {
	[FoldoutGroup("Refs")]
	public GameObject scoreWindow;

	[Title("End Game Bonuses")]
	[FoldoutGroup("Refs")] public TMP_Text bonusValue;
	[FoldoutGroup("Refs")] public TMP_Text bonusLabel;
	[FoldoutGroup("Refs")] public GameObject bonusRow;

	[FoldoutGroup("Stats Window")] public GameObject statsWindow;
	[FoldoutGroup("Stats Window")] public GameObject statParentPeg;
	[FoldoutGroup("Stats Window")] public GameObject statParentCrib;
	[FoldoutGroup("Stats Window")] public GameObject statParentMugs;
	[FoldoutGroup("Stats Window")] public GameObject statParentProgress;

	[FoldoutGroup("Stats Window")] public TMP_Text labelPegScore;
	[FoldoutGroup("Stats Window")] public TMP_Text labelCribScore;
	[FoldoutGroup("Stats Window")] public TMP_Text labelMugginsScore;
	[FoldoutGroup("Stats Window")] public TMP_Text labelProgress;
	[FoldoutGroup("Stats Window")] public TMP_Text labelProgressTitle;
	[FoldoutGroup("Stats Window")] public Image imageProgress;
	[FoldoutGroup("Stats Window")] public GameObject progressFx;

	/// <summary>
	/// Base score at or above which the progress texts take colorFire and progressFx is switched on
	/// after the bar fills; with 65, a base of 70 gets fire and 64 does not.
	/// </summary>
	[FoldoutGroup("Stats Window")] public int progressFxThreshold = 65;
	[FoldoutGroup("Stats Window")] public Color colorNormal = Colors.white();
	[FoldoutGroup("Stats Window")] public Color colorFire = Colors.orangeLt();
	
	/// <summary>
	/// Fraction of the bar to fill, set by setLabels as base / 71 clamped to 0..1; a base of 50
	/// gives about 0.70.
	/// </summary>
	private float progressMax = 1f;
	private bool activeFire;
	/// <summary>
	/// Copied into animSpeed by showAnimated, so every delay in the sequence scales from this
	/// value.
	/// </summary>
	private float customAnimSpeed = 0.25f;

	/// <summary>
	/// Hides only the bonus label and value, not bonusRow itself, so the row's active state chosen
	/// in setLabels survives for showScores to test.
	/// </summary>
	protected override void hideRows() {

		base.hideRows();

		popupWindow.transform.localScale = Vector3.one;
		
		Tools.Hide(windowTitle);
		Tools.Hide(scoreWindow);
		Tools.Hide(statsWindow);
		Tools.Hide(statParentPeg);
		Tools.Hide(statParentCrib);
		Tools.Hide(statParentMugs);
		Tools.Hide(statParentProgress);
		Tools.Hide(bonusLabel);
		Tools.Hide(bonusValue);
	}

	void setLabels(CribbageGameSession game, int finalScore, int scoreFromTime, int highScore, int topScoreToday) {
		finalValue.text = Formatter.commaSep(finalScore);
		timeValue.text = Formatter.commaSep(scoreFromTime);

		// Rounded half of the bonus; the row showing it may still be deactivated below.
		bonusValue.text = Formatter.commaSep(Mathf.RoundToInt((float)game.scoreBonus));
		
		// Rounded base score, shared by the bonus label choice, the progress label and the bar
		// fill.
		int progress = Mathf.RoundToInt(game.scoreBase);
		
		// The bonus row appears only when muggins is zero or negative; a base under 71 is labelled
		// "Strike bonus", 71 or more "Perfect game".
		if(game.scoreMuggins <= 0) {
			bonusRow.Activate();
			
			if(progress < 71)
				bonusLabel.text = "Strike bonus";
			else
				bonusLabel.text = "Perfect game";
		}
		else
			bonusRow.Deactivate();
		
		// Shown score is base times multiplier, rounded, e.g. 40 × 1.5 gives 60.
		scoreValue.text = Formatter.commaSep(Mathf.RoundToInt(game.scoreBase * game.getScoreMultiplier()));
		dayScoreValue.text = Formatter.commaSep(topScoreToday);
		highScoreValue.text = Formatter.commaSep(highScore);

		labelPegScore.text = Formatter.commaSep(Mathf.RoundToInt(game.scorePegging));
		labelCribScore.text = Formatter.commaSep(Mathf.RoundToInt(game.scoreHands));
		labelMugginsScore.text = Formatter.commaSep(Mathf.RoundToInt(game.scoreMuggins));
		
		labelProgress.text = Formatter.commaSep(progress);
		// Reset to empty so showStats animates the fill from zero.
		imageProgress.fillAmount = 0f;
		progressMax = Mathf.Clamp01(progress / 71f);
		progressFx.Deactivate();
		activeFire = progress >= progressFxThreshold;
		
		Color tint = activeFire ? colorFire : colorNormal;
		
		labelProgress.color = tint;
		labelProgressTitle.color = tint;
	}

	public IEnumerator showWindow() {
		// Each fade is awaited, so the title starts only after the background finishes.
		yield return Anims.fadeIn(background, animSpeed);
		yield return Anims.fadeIn(windowTitle, animSpeed);
	}

	public IEnumerator showScores(bool newToday, bool newHigh) {

		// In each row the label fades at once and the value a third of animSpeed later, and the
		// next row waits 1.5 × animSpeed, so neighbouring rows overlap slightly.
		yield return Anims.fadeIn(scoreWindow, animSpeed);

		audioModel.Play( audioModel.scoreRow );
		StartCoroutine( Anims.fadeIn(scoreLabel, animSpeed) );
		StartCoroutine( Anims.fadeIn(scoreValue, animSpeed, animSpeed * 0.333f) );
		
		yield return new WaitForSeconds(animSpeed * 1.5f);

		// Skipped when setLabels deactivated the row because muggins was positive.
		if(bonusRow.activeSelf) {
			audioModel.Play( audioModel.bonusRow );
			StartCoroutine( Anims.fadeIn(bonusLabel, animSpeed) );
			StartCoroutine( Anims.fadeIn(bonusValue, animSpeed, animSpeed * 0.333f) );
			yield return new WaitForSeconds(animSpeed * 1.5f);
		}
		
		audioModel.Play( audioModel.bonusRow );
		StartCoroutine( Anims.fadeIn(timeLabel, animSpeed) );
		// The callback runs when the time value's fade completes, starting the separator's sound
		// and slide.
		StartCoroutine( Anims.fadeIn(timeValue, animSpeed, animSpeed * 0.333f, delegate {

			audioModel.Play( audioModel.separatorRow );
			StartCoroutine( Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed) );
		}));
		
		yield return new WaitForSeconds(animSpeed * 1.5f);

		// The separator is made fully opaque after its slide-in has been started.
		finalSeparator.color = Colors.alpha(finalSeparator.color, 1f);
		
		yield return new WaitForSeconds(animSpeed * 1f);

		audioModel.Play( audioModel.finalScoreRow );
		StartCoroutine( Anims.fadeIn(finalLabel, animSpeed) );
		StartCoroutine( Anims.fadeIn(finalValue, animSpeed, animSpeed * 0.333f) );
		
		yield return new WaitForSeconds(animSpeed * 1.5f);

		// The daily-best row is shown only when its label is assigned; the best-score row below
		// has no such check.
		if(dayScoreLabel != null) {

			if(newToday) {
				// Colours are set with zero alpha so the fades start from transparent; only a new
				// best fades in its "new" marker, which otherwise stays invisible.
				dayScoreLabel.color = Colors.yellowLt(0f);
				dayScoreValue.color = Colors.yellowLt(0f);
				dayScoreNew.color = Colors.yellowLt(0f);
				
				StartCoroutine( Anims.fadeIn(dayScoreNew, animSpeed, animSpeed * 0.666f) );
				audioModel.Play( audioModel.highScoreRowNewHigh );
			}
			else {
				dayScoreLabel.color = Colors.grayVeryLight(0f);
				dayScoreValue.color = Colors.grayVeryLight(0f);
				dayScoreNew.color = Colors.grayVeryLight(0f);
				
				audioModel.Play( audioModel.highScoreRow );
			}
		
			StartCoroutine( Anims.fadeIn(dayScoreLabel, animSpeed) );
			StartCoroutine( Anims.fadeIn(dayScoreValue, animSpeed, animSpeed * 0.333f) );

			yield return new WaitForSeconds(animSpeed * 1.5f);
		}

		if(newHigh) {
			highScoreLabel.color = Colors.yellowLt(0f);
			highScoreValue.color = Colors.yellowLt(0f);
			highScoreNew.color = Colors.yellowLt(0f);
				
			StartCoroutine( Anims.fadeIn(highScoreNew, animSpeed, animSpeed * 0.666f) );
			audioModel.Play( audioModel.highScoreRowNewHigh );
		}
		else {
			highScoreLabel.color = Colors.grayVeryLight(0f);
			highScoreValue.color = Colors.grayVeryLight(0f);
			highScoreNew.color = Colors.grayVeryLight(0f);
				
			audioModel.Play( audioModel.highScoreRow );
		}
			
		StartCoroutine( Anims.fadeIn(highScoreLabel, animSpeed) );
		StartCoroutine( Anims.fadeIn(highScoreValue, animSpeed, animSpeed * 0.333f) );
		
		yield return new WaitForSeconds(animSpeed * 1.5f);
	}

	public IEnumerator showButtons() {

		// Only buttons that exist and are active in the hierarchy are faded in.
		if(submitBtn != null && submitBtn.gameObject.activeInHierarchy)
			StartCoroutine( Anims.fadeIn(submitBtn.gameObject, animSpeed) );

		if(restartBtn != null && restartBtn.gameObject.activeInHierarchy)
			StartCoroutine( Anims.fadeIn(restartBtn.gameObject, animSpeed) );
		
		if(quitBtn != null && quitBtn.gameObject.activeInHierarchy)
			StartCoroutine( Anims.fadeIn(quitBtn.gameObject, animSpeed) );

		// Fuses start at once, without waiting for the button fades.
		startFuses();

		yield return new WaitForSeconds(animSpeed);
	}

	public IEnumerator showStats() {
		yield return Anims.fadeIn(statsWindow, animSpeed);

		audioModel.Play( audioModel.scoreRow );
		// The three stat rows appear one after another, each with its own sound.
		yield return Anims.fadeIn(statParentPeg, animSpeed * 0.666f);

		audioModel.Play( audioModel.scoreRow );
		yield return Anims.fadeIn(statParentCrib, animSpeed * 0.666f);

		audioModel.Play( audioModel.scoreRow );
		yield return Anims.fadeIn(statParentMugs, animSpeed * 0.666f);

		// The progress row's fade is not awaited, so the bar fill below runs alongside it.
		StartCoroutine( Anims.fadeIn(statParentProgress, animSpeed * 0.666f) );
		
		float fillTime = 1f;
		float remain = fillTime;

		// Each frame subtracts deltaTime from the one-second budget, turns the elapsed fraction
		// into an ease-in-out percentage and scales it by progressMax.
		while(remain > 0f) {
			yield return null;
			
			remain -= Time.deltaTime;
			float timePct = Mathf.Clamp01(remain / fillTime);
			float pct = Anims.getPct(1f - timePct, 1f, Anims.Modes.EaseInOut);
			imageProgress.fillAmount = (pct * progressMax);
		}

		// The fire effect is decided only after the fill ends.
		if(activeFire)
			progressFx.Activate();
		else
			progressFx.Deactivate();
	}

	void setTitle(ScoreSummaryView.EndGameReason reason, int strikes) {
		switch(reason) {
		case ScoreSummaryView.EndGameReason.Timeout:
			windowTitle.text = "Time's Up";
			break;
		case ScoreSummaryView.EndGameReason.NoMoves:
			// Running out of moves is split by strikes: three or more titles "Out of Moves", fewer
			// "Out of Cards".
			if(strikes >= 3)
				windowTitle.text = "Out of Moves";
			else
				windowTitle.text = "Out of Cards";
			break;
		case ScoreSummaryView.EndGameReason.Complete:
			windowTitle.text = "Game Complete";
			break;
		default:
			windowTitle.text = "Game Over";
			break;
		}
	}

	public void showAnimated(IGameControllerDelegate del, ScoreSummaryView.EndGameReason reason, 
								CribbageGameSession game, int finalScore, int scoreFromTime, 
								int highScore, int topScoreToday) {
		
		isVisible = true;
		gameDelegate = del;
		setupButton();

		setTitle(reason, game.strikes);
		// Labels are written before hideRows; hiding keeps their text for the later fades.
		setLabels(game, finalScore, scoreFromTime, highScore, topScoreToday);
		
		hideRows();
		
		animSpeed = customAnimSpeed;
		
		// Stats show only for a final score above zero; ties count as new bests because of >=, so
		// a final of 120 against a best of 120 is gold.
		StartCoroutine( showSequence(finalScore > 0, finalScore >= topScoreToday, finalScore >= highScore) );
	}

	/// <summary>
	/// The stats window is switched on or off before the popup animates, then the stats, scores and
	/// buttons play in order, each awaited.
	/// </summary>
	IEnumerator showSequence(bool shouldShowStats, bool newToday, bool newHigh) {

		if(shouldShowStats)
			statsWindow.Activate();
		else
			statsWindow.Deactivate();
		
		yield return showWindow();

		if(shouldShowStats)
			yield return showStats();

		yield return showScores(newToday, newHigh);

		yield return showButtons();
	}
}
