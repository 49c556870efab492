/*
 * Keeps the scoring rules and running tallies for one 21-style solitaire round, built on the score
 * and round time inherited from GameSession. Tuning comes from addSolitaireParams, where a
 * negative argument falls back to the default, or from setDefaultParams; until either runs, the
 * field initializers already hold the same point values. Each score method adds its award to the
 * inherited score and returns that award, so the caller can show it. The public counters are
 * raised by scoreStreak, scoreStrike, scoreBonusTime or directly through the fields, and
 * resetScore zeroes them together.
 */
using System;
using UnityEngine;

public class Blitz21GameSession : GameSession
{
    /// <summary>
    /// Casts the shared GameSession.ActiveGame and yields null when no session is active or the
    /// active one is another GameSession type, so callers must null-check. The setter writes
    /// through to the base static.
    /// </summary>
    public static new Blitz21GameSession ActiveGame
    {
        get
        {
            GameSession gameSession = GameSession.ActiveGame;
            if (gameSession is Blitz21GameSession)
            {
                return (Blitz21GameSession)gameSession;
            }
            return null;
        }
        set
        {
            GameSession.ActiveGame = value;
        }
    }	

    /// <summary>
    /// Last time bonus from computeTimeBonus; resetScore clears it.
    /// </summary>
    public float scoreFromTime;
    public int strikeMax = 3;
    public int streak;
    public int solvedCards;
    public int solvedStacks;
    public int streakMax;
    public int discards;
    public int bustedCards;
    public int bustedStacks;
    public int strikes;
    public int remaining;

    /// <summary>
    /// Fallback values that setDefaultParams uses, and that addSolitaireParams uses whenever an
    /// argument is negative.
    /// </summary>
    private float scorePtsTimeRemainDefault = 10f;
    private float scorePtsStackExactDefault = 400f;
    private float scorePtsStackWildDefault = 200f;
    private float scorePtsStackFullDefault = 600f;
    private float scorePts777Default = 100f;
    private float scorePtsNoBustDefault = 100f;
    private float scorePtsPerfectDefault = 1000f;
    private float scorePtsStreakStepDefault = 250f;
    private int strikeMaxDefault = 3;

    private bool allowLucky7Default = false;
    public bool allowLucky7; // 7s can be Wild in the middle of the stack

    private float scorePtsTimeRemain = 10f; // how many points per remaining second with a completed stack
    private float scorePtsStackExact = 400f;
    private float scorePtsStackWild = 200f;
    private float scorePtsStackFull = 600f;
    private float scorePts777 = 100f;
    private float scorePtsNoBust = 100f; // how many points bonus if you discard all cards without busting even once
    private float scorePtsPerfect = 1000f;
    private float scorePtsStreakStep = 250f; // step for extra streak bonus

    /// <summary>
    /// A negative argument means use the default, so zero is a valid value that turns a bonus off.
    /// Round time is the exception: zero also counts as unset there. The round-time default is 600
    /// seconds, or 180 when the AppModel flag checked here is on.
    /// </summary>
    public void addSolitaireParams(float paramRoundTime, float paramScorePtsTimeRemain, float paramScoreSolveStackExact, float paramScoreSolveStackWild, float paramScoreSolveStackFull, float paramScorePerfect, float paramScore777, float paramScoreNoBust, float paramScoreStreakStep, int paramStrikeMax, int paramAllowLucky7)
    {
        if (!AppModel.SkillzEnabled)
        {
            this.roundTimeDefault = 600f;
        }
        else
        {
            this.roundTimeDefault = 180f;
        }
        
        this.roundTime = ((paramRoundTime <= 0f) ? this.roundTimeDefault : paramRoundTime);
        this.scorePtsTimeRemain = ((paramScorePtsTimeRemain < 0f) ? this.scorePtsTimeRemainDefault : paramScorePtsTimeRemain);
        this.scorePtsStackExact = ((paramScoreSolveStackExact < 0f) ? this.scorePtsStackExactDefault : paramScoreSolveStackExact);
        this.scorePtsStackWild = ((paramScoreSolveStackWild < 0f) ? this.scorePtsStackWildDefault : paramScoreSolveStackWild);
        this.scorePtsStackFull = ((paramScoreSolveStackFull < 0f) ? this.scorePtsStackFullDefault : paramScoreSolveStackFull);
        this.scorePtsPerfect = ((paramScorePerfect < 0f) ? this.scorePtsPerfectDefault : paramScorePerfect);
        this.scorePts777 = ((paramScore777 < 0f) ? this.scorePts777Default : paramScore777);
        this.scorePtsNoBust = ((paramScoreNoBust < 0f) ? this.scorePtsNoBustDefault : paramScoreNoBust);
        this.scorePtsStreakStep = ((paramScoreStreakStep < 0f) ? this.scorePtsStreakStepDefault : paramScoreStreakStep);
        this.strikeMax = ((paramStrikeMax < 0) ? this.strikeMaxDefault : paramStrikeMax);
        // Tri-state int: a negative value keeps the default (false), 1 turns it on, and any other
        // value, including 0 or 2, turns it off.
        this.allowLucky7 = ((paramAllowLucky7 < 0) ? this.allowLucky7Default : (paramAllowLucky7 == 1));
    }

    /// <summary>
    /// Gives the same result as passing -1 for every argument to addSolitaireParams.
    /// </summary>
    public void setDefaultParams() {
        if (!AppModel.SkillzEnabled)
        {
            this.roundTimeDefault = 600f;
        }
        else
        {
            this.roundTimeDefault = 180f;
        }
        
        this.roundTime = this.roundTimeDefault;
        this.scorePtsTimeRemain = this.scorePtsTimeRemainDefault;
        this.scorePtsStackExact = this.scorePtsStackExactDefault;
        this.scorePtsStackWild = this.scorePtsStackWildDefault;
        this.scorePtsStackFull = this.scorePtsStackFullDefault;
        this.scorePtsPerfect = this.scorePtsPerfectDefault;
        this.scorePts777 = this.scorePts777Default;
        this.scorePtsNoBust = this.scorePtsNoBustDefault;
        this.scorePtsStreakStep = this.scorePtsStreakStepDefault;
        this.strikeMax = this.strikeMaxDefault;
        this.allowLucky7 = this.allowLucky7Default;
    }

    public float scorePerfectGame()
    {
        float pts = this.scorePtsPerfect;
        score += pts;
        return pts;
    }

    public float scoreNoBustGame()
    {
        float pts = this.scorePtsNoBust;
        score += pts;
        return pts;
    }

    public enum StackClearType { ExactValue, Wild, FullCount, AllSevens }

    /// <summary>
    /// Picks the points for how the stack was cleared, adds them to score and returns them; with
    /// default tuning, a Wild clear adds 200.
    /// </summary>
    public float scoreStackClear(StackClearType clearType)
    {
        float pts;
        switch (clearType) 
        {
            case StackClearType.Wild:
                pts = this.scorePtsStackWild;
                break;

            case StackClearType.FullCount:
                pts = this.scorePtsStackFull;
                break;

            case StackClearType.AllSevens:
                pts = this.scorePts777;
                break;

            // Any enum value not listed above scores as an exact clear.
            case StackClearType.ExactValue:
            default:
                pts = this.scorePtsStackExact;
                break;
        }
        
        score += pts;
        return pts;
    }

    private float computeSolvedCardScale()
    {
        // Dividing by a float keeps the fraction, so 26 solved cards give 0.5. Clamp01 caps the
        // scale at 1 even if more than 52 are counted.
        float cardScale = Mathf.Clamp01(solvedCards / 52f); // 52 cards at max, solvedCards should never get over this number!
        return cardScale;
    }

    /// <summary>
    /// Scales the per-second bonus by the share of cards solved and stores it without touching
    /// score. Example: 26 cards, 60 seconds left and 10 points per second give 0.5 × 60 × 10 = 300.
    /// </summary>
    public float computeTimeBonus(float timeRemain, float timeMax)
    {        
        float cardScale = computeSolvedCardScale();
        this.scoreFromTime = cardScale * timeRemain * this.scorePtsTimeRemain;
        return this.scoreFromTime;
    }

    /// <summary>
    /// Sets solvedCards first because computeTimeBonus reads it, then adds the bonus to score; a
    /// second call adds the bonus again.
    /// </summary>
    public float scoreBonusTime(int cards, float timeRemain, float timeMax)
    {
        this.solvedCards = cards;

        this.scoreFromTime = computeTimeBonus(timeRemain, timeMax);
        this.score += this.scoreFromTime;

        return this.scoreFromTime;
    }

    /// <summary>
    /// Adds one success to the streak, updates the best streak and awards bonusLevel × step. With
    /// the default step of 250, the first success scores 0 (level 0), the second 250 and the third
    /// 500.
    /// </summary>
    public void scoreStreak(out float scoreDelta, out int bonusLevel)
    {
        this.streak++;
        this.streakMax = Math.Max(this.streakMax, this.streak);

        bonusLevel = this.streak - 1; // first level is reaching 2, zero is reaching 1
        if (bonusLevel < 0) {
            scoreDelta = 0;
            return;
        }
        scoreDelta = bonusLevel * this.scorePtsStreakStep;
        this.score += scoreDelta;
    }

    public void resetStreak()
    {
        this.streak = 0;
    }

    public void scoreStrike()
    {
        this.strikes++;
    }

    /// <summary>
    /// Clears the round's tallies after the base reset; the tuning values, strikeMax and remaining
    /// keep their values.
    /// </summary>
    public override void resetScore()
    {
        base.resetScore();
        this.scoreFromTime = 0;
        this.solvedStacks = 0;
        this.solvedCards = 0;
        this.streak = 0;
        this.streakMax = 0;
        this.discards = 0;
        this.bustedCards = 0;
        this.bustedStacks = 0;
        this.strikes = 0;
    }

}
