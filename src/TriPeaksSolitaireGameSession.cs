/*
 * Holds the scoring state for one tri-peaks solitaire round on top of GameSession: configurable
 * point values, draw count and round time, plus streak, solved-card and solved-stack counters.
 * Setup runs through addSolitaireParams or setDefaultParams, after which each score method adds
 * its points to the inherited score and returns the amount added. The undo methods roll back
 * counters only, and resetScore clears both the base score and every counter here.
 */
using System.Linq;
using UnityEngine;

public class TriPeaksSolitaireGameSession : GameSession
{
	/// <summary>
	/// Typed view of the shared active session: yields null when the active session is some other
	/// GameSession subtype, while the setter writes straight through to the base property.
	/// </summary>
	new public static TriPeaksSolitaireGameSession ActiveGame
	{
		get
		{
			GameSession session = GameSession.ActiveGame;
			if (session is TriPeaksSolitaireGameSession)
			{
				return (TriPeaksSolitaireGameSession)session;
			}
			return null;
		}
		set { GameSession.ActiveGame = value; }
	}

	public enum PairType
	{
		Waste,	// for drawCards at some point ( =0 ~ =1 )
		Mixed,	// drawCards plus 1-2 ( 2 ~ 4 )
		Table	// 5+ ( 5+ )
	}

	/// <summary>
	/// Fallback values; setDefaultParams copies them into the live fields below, and
	/// addSolitaireParams uses them when a given value is out of range.
	/// </summary>
	private float scorePtsGameDoneDefault = 5000f;
	private float scorePtsScoreWasteDefault = 50f;
	private float scorePtsTimeRemainDefault = 4f;	// * seconds left
	private float scorePtsCardsRemainDefault = 50f; // * cards remaining
	private float scorePtsStackBaseDefault = 250f;	// base val
	private float scorePtsStackEachDefault = 250f;	// x Num-stacks 1 (base) 2 3
	private float scorePtsStackFinalDefault = 250f; // final bonus
	private float scorePtsStreakStepDefault = 10f;

	private float scorePtsGameDone = 5000f;
	private float scorePtsScoreWaste = 50f;
	private float scorePtsTimeRemain = 4f;	// * seconds left
	private float scorePtsCardsRemain = 50f; // * cards remaining
	private float scorePtsStackBase = 250f;	// base val
	private float scorePtsStackEach = 250f;	// x Num-stacks 1 (base) 2 3
	private float scorePtsStackFinal = 250f; // final bonus
	private float scorePtsStreakStep = 10f;

	public int drawCards = 1;
	public int drawCardsDefault = 1;

	public float scoreFromCards = 0;
	public float scoreFromTime = 0;

	public int streak = 0;
	public int solvedCards = 0;
	public int solvedStacks = 0;

	/// <summary>
	/// Applies per-match settings. Draw count and round time fall back to their defaults when zero
	/// or negative, but score values fall back only when negative, so passing 0 switches that kind
	/// of score off.
	/// </summary>
	public void addSolitaireParams(int paramDrawCards, float paramRoundTime,
									float paramScorePtsGameDone,
									float paramScorePtsScoreWaste,
									float paramScorePtsTimeRemain,
									float paramScorePtsCardsRemain,
									float paramScoreSolveStackBase,
									float paramScoreSolveStackEach,
									float paramScoreSolveStackFinal,
									float paramScoreStreakStep)
	{
		// Chosen first because the roundTime fallback just below reads it.
		if (!AppModel.SkillzEnabled)
			roundTimeDefault = 600f;	// 10 minutes
		else
			roundTimeDefault = 180f;	// 3 minutes for 1 free game

		drawCards = paramDrawCards > 0 ? paramDrawCards : drawCardsDefault;
		roundTime = paramRoundTime > 0 ? paramRoundTime : roundTimeDefault;
		scorePtsGameDone = paramScorePtsGameDone >= 0 ? paramScorePtsGameDone : scorePtsGameDoneDefault;
		scorePtsScoreWaste = paramScorePtsScoreWaste >= 0 ? paramScorePtsScoreWaste : scorePtsScoreWasteDefault;
		scorePtsTimeRemain = paramScorePtsTimeRemain >= 0 ? paramScorePtsTimeRemain : scorePtsTimeRemainDefault;
		scorePtsCardsRemain = paramScorePtsCardsRemain >= 0 ? paramScorePtsCardsRemain : scorePtsCardsRemainDefault;
		scorePtsStackBase = paramScoreSolveStackBase >= 0 ? paramScoreSolveStackBase : scorePtsStackBaseDefault;
		scorePtsStackEach = paramScoreSolveStackEach >= 0 ? paramScoreSolveStackEach : scorePtsStackEachDefault;
		scorePtsStackFinal = paramScoreSolveStackFinal >= 0 ? paramScoreSolveStackFinal : scorePtsStackFinalDefault;
		scorePtsStreakStep = paramScoreStreakStep >= 0 ? paramScoreStreakStep : scorePtsStreakStepDefault;
	}

	public void setDefaultParams()
	{
		if (!AppModel.SkillzEnabled)
			roundTimeDefault = 600f;	// 10 minutes
		else
			roundTimeDefault = 180f;	// 3 minutes for 1 free game

		drawCards = drawCardsDefault;
		roundTime = roundTimeDefault;
		scorePtsGameDone = scorePtsGameDoneDefault;
		scorePtsScoreWaste = scorePtsScoreWasteDefault;
		scorePtsTimeRemain = scorePtsTimeRemainDefault;
		scorePtsCardsRemain = scorePtsCardsRemainDefault;
		scorePtsStackBase = scorePtsStackBaseDefault;
		scorePtsStackEach = scorePtsStackEachDefault;
		scorePtsStackFinal = scorePtsStackFinalDefault;
		scorePtsStreakStep = scorePtsStreakStepDefault;
	}

	/// <summary>
	/// Each cleared card extends the streak, counts toward the time-bonus scale and earns the flat
	/// per-card value.
	/// </summary>
	public float scoreCard()
	{
		streak++;
		solvedCards++;
		float scoreVal = scorePtsScoreWaste;	// base
		score += scoreVal;
		return scoreVal;
	}

	/// <summary>
	/// Rolls back both counters only; score is not reduced here.
	/// </summary>
	public void undoScoreCard()
	{
		solvedCards--;
		streak--;
	}

	public float scoreCardRemain()
	{
		float scoreVal = scorePtsCardsRemain;
		score += scoreVal;
		return scoreVal;
	}

	/// <summary>
	/// Worth grows with the stacks already cleared: with defaults the first gives 250, the second
	/// 500, and the third 750 plus the 250 final bonus for 1000, since the count is bumped before
	/// the three-stack check.
	/// </summary>
	public float scoreStackClear()
	{
		float scoreVal = scorePtsStackBase + (solvedStacks * scorePtsStackEach);
		solvedStacks++;
		if (solvedStacks >= 3)
		{
			scoreVal += scorePtsStackFinal;
		}
		score += scoreVal;
		return scoreVal;
	}

	public void undoStackClear()
	{
		solvedStacks--;
	}

	public float scoreGameDone()
	{
		float scoreVal = scorePtsGameDone;
		score += scoreVal;
		return scoreVal;
	}

	/// <summary>
	/// Fraction of 35 cards solved, capped at 1; 14 cards gives 0.4.
	/// </summary>
	private float computeSolvedCardScale()
	{
		return Mathf.Clamp01(solvedCards / 35.0f);
	}
	/// <summary>
	/// Scales the per-second points by progress: 60 seconds left at 4 points with 14 cards solved
	/// gives 0.4 × 60 × 4 = 96.
	/// </summary>
	public float computeTimeBonus(float timeRemain, float timeMax)
	{
		float solvedCardScale = computeSolvedCardScale();
		scoreFromTime = solvedCardScale * timeRemain * scorePtsTimeRemain;
		return scoreFromTime;	// score points per second remaining
	}

	/// <summary>
	/// Same figure as computeTimeBonus, but also added to score.
	/// </summary>
	public float scoreBonusTime(float timeRemain, float timeMax)
	{
		scoreFromTime = computeTimeBonus(timeRemain, timeMax); 
		score += scoreFromTime;
		return scoreFromTime;	// score points per second remaining
	}

	/// <summary>
	/// Below 10, only even streaks pay, at half the streak: 4 gives level 2, worth 20 points with a
	/// step of 10, while 7 gives 0. From 10 on, the level is the streak minus 5, so 10 gives 5 and
	/// 12 gives 7.
	/// </summary>
	public void scoreStreak(out float scoreDelta, out int bonusLevel)
	{
		// get from "streak" -> standard
		bonusLevel = 0;
		if (streak < 10)
		{
			if ((streak & 1) == 0) // even
			{
				bonusLevel = streak / 2;
			}
			// else odd, no streak scoring
		}
		else
		{
			bonusLevel = streak - 5;
		}

		// A negative streak would give a negative level; such cases add nothing to score.
		if (bonusLevel < 0)
		{
			scoreDelta = 0;
			return; // ??? shouldn't be, but coded
		}

		scoreDelta = bonusLevel * scorePtsStreakStep;
		score += scoreDelta;
	}

	public void resetStreak()
	{
		streak = 0;
	}

	// Game Score is over to TriPeaksSolitaireGameController ...
	public override void resetScore()
	{
		// The base reset runs first, then every counter and breakdown field of this class is
		// zeroed.
		base.resetScore();
		scoreFromCards = 0;
		scoreFromTime = 0;
		solvedCards = 0;
		solvedStacks = 0;
		streak = 0;
	}
}
