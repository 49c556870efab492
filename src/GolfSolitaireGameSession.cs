using System;
using UnityEngine;
using Sirenix.OdinInspector;


/// <summary>
/// Score state for one Golf Solitaire session. Score-point settings are refreshed from match
/// parameters or defaults each session.
/// </summary>
[Serializable]
public class GolfSolitaireGameSession : GameSession
{
    // scoring values in general
    private float scorePtsScoreWasteDefault = 50f;   // score points for playing or drawing a card
    private float scorePtsTimeRemainDefault = 4f;    // score per second remaining in round times
    private float scorePtsCardsRemainDefault = 50f;   // score of all cards remaining in round times
    private float scorePtsStackBaseDefault = 100f;    // score for solving base stack
    private float scorePtsStackEachDefault = 25f;    // score for each stack solved beyond the first
    private float scorePtsStackFinalDefault = 125f;    // score for last stack solved
    private float scorePtsStreakStepDefault = 10f;    // score points for each step of the play streak

    // scoring values in session
    private float scorePtsScoreWaste = 50f;    // score points for playing or drawing a card
    private float scorePtsTimeRemain = 4f;    // score per second remaining in round timems
    private float scorePtsCardsRemain = 50f;   // score of all cards remaining in round times
    private float scorePtsStackBase = 100f;    // score for solving base stack
    private float scorePtsStackEach = 25f;    // score for each stack solved beyond the first
    private float scorePtsStackFinal = 25f;    // score for last stack solved
    private float scorePtsStreakStep = 10f;    // score points for each step of the play streak

    // game session settings
    public int drawCards = 1;               // default to one card draw rule
    public int drawCardsDefault = 1;        // default to one card draw rule

    /// <summary>
    /// Never assigned here, so it stays 0, and a default game-done bonus adds nothing.
    /// </summary>
    private float scorePtsGameDoneDefault;
    private float scorePtsGameDone = 0;      // score on game finished

    // score tracking in the session
    public int streak = 0;                  // play streak for current session
    public float scoreFromCards = 0;        // score derived from cards played
    public float scoreFromTime = 0;         // score derived from time remaining in round
    public int solvedStacks = 0;            // count of stacks solved
    public int solvedCards = 0;             // count of cards solved in this round

    public enum PairType {
        Waste,
        Mixed,
        Table
    }

    // Singleton getter
    public new static GolfSolitaireGameSession ActiveGame {
        get {
            GameSession session = GameSession.ActiveGame;
            if (session is GolfSolitaireGameSession) {
                return (GolfSolitaireGameSession)session;
            }
            return null;
        }
        set {
            GameSession.ActiveGame = value;
        }
    }

    // setup the session from Skillz parameters
    public void addSolitaireParams(
        int paramDrawCards,
        float paramRoundTime,
        float paramScorePtsGameDone,
        float paramScorePtsScoreWaste,
        float paramScorePtsTimeRemain,
        float paramScorePtsCardsRemain,
        float paramScoreSolveStackBase,
        float paramScoreSolveStackEach,
        float paramScoreSolveStackFinal,
        float paramScoreStreakStep
    ){
        // settings
        if (!AppModel.SkillzEnabled) {
            roundTimeDefault = 600f;
        }
        else {
            roundTimeDefault = 180;
        }

        // Draw count and round time fall back to defaults when zero or negative. Score values fall
        // back only when negative, so a zero is kept.
        drawCards = (paramDrawCards > 0) ? paramDrawCards : drawCardsDefault;
        roundTime = (paramRoundTime > 0) ? paramRoundTime : roundTimeDefault;

        // scoring
        scorePtsGameDone = (paramScorePtsGameDone >= 0) ? paramScorePtsGameDone : scorePtsGameDoneDefault;
        scorePtsScoreWaste = (paramScorePtsScoreWaste >= 0) ? paramScorePtsScoreWaste : scorePtsScoreWasteDefault;
        scorePtsTimeRemain = (paramScorePtsTimeRemain >= 0) ? paramScorePtsTimeRemain : scorePtsTimeRemainDefault;
        scorePtsCardsRemain = (paramScorePtsCardsRemain >= 0) ? paramScorePtsCardsRemain : scorePtsCardsRemainDefault;
        scorePtsStackBase = (paramScoreSolveStackBase >= 0) ? paramScoreSolveStackBase : scorePtsStackBaseDefault;
        scorePtsStackEach = (paramScoreSolveStackEach >= 0) ? paramScoreSolveStackEach : scorePtsStackEachDefault;
        scorePtsStackFinal = (paramScoreSolveStackFinal >= 0) ? paramScoreSolveStackFinal : scorePtsStackFinalDefault;
        scorePtsStreakStep = (paramScoreStreakStep >= 0) ? paramScoreStreakStep : scorePtsStreakStepDefault;
    }

    public void setDefaultParams() {
        // settings
        if (!AppModel.SkillzEnabled) {
            roundTimeDefault = 600f;
        }
        else {
            roundTimeDefault = 180;
        }

        drawCards = drawCardsDefault;
        roundTime = roundTimeDefault;

        // scoring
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
    /// undoScoreCard reverts only the counters; score keeps the points added here.
    /// </summary>
    public float scoreCard() {
        streak++;
        solvedCards++;

        float pointsScored = scorePtsScoreWaste;
        score += pointsScored;

        return pointsScored;
    }

    public void undoScoreCard() {
        solvedCards--;
        streak--;
    }

    public float scoreCardRemain() {
        float pointsScored = scorePtsCardsRemain;
        score += pointsScored;

        return pointsScored;
    }

    public float scoreStackClear() {
        // Priced before the increment. With 100/25, the first stack scores 100 and the third 100 +
        // 2*25 = 150. The eighth also adds the final bonus.
        float pointsScored = scorePtsStackBase + solvedStacks*scorePtsStackEach;
        solvedStacks++;
        if (solvedStacks >= 8)
            pointsScored += scorePtsStackFinal;

        score += pointsScored;

        return pointsScored;
    }

    public void undoStackClear() {
        solvedStacks--;
    }

    public float scoreGameDone() {
        float pointsScored = scorePtsGameDone;
        score += pointsScored;

        return pointsScored;
    }

    /// <summary>
    /// 40 solved cards earns the full time bonus. For example, 20 cards gives 0.5.
    /// </summary>
    private float computeSolvedCardScale() {
        float scale = 0;
        scale = (float)solvedCards / 40.0f;

        scale = Mathf.Clamp01(scale);

        return scale;
    }

    public float computeTimeBonus(float timeRemain, float timeMax) {
        float cardSolveScale = computeSolvedCardScale();
        // For example, 20 cards, 30 s left and 4 points per second give 0.5 * 30 * 4 = 60.
        scoreFromTime = cardSolveScale * timeRemain * scorePtsTimeRemain;
        return scoreFromTime;
    }

    public float scoreBonusTime(float timeRemain, float timeMax) {
        scoreFromTime = computeTimeBonus(timeRemain, timeMax);

        score += scoreFromTime;
        return scoreFromTime;
    }

    /// <summary>
    /// Streak levels: 3, 6, 9 give 1, 2, 3. Odd streaks 11 to 19 give 4 to 8. From 20, the level is
    /// streak - 11, so 20 gives 9. Other streaks give 0.
    /// </summary>
    public void scoreStreak(out float scoreDelta, out int bonusLevel) {
        bonusLevel = 0;

        if (streak < 10) {
            // 1-10
            if ((streak % 3) == 0) {
                // 3,6,9
                bonusLevel = Mathf.FloorToInt(streak/3);
            }
        }
        else if (streak < 20) {
            // 11-19
            if ((streak % 2) == 1) {
                bonusLevel = 3 + (streak - 9)/2;
            }
        }
        else {
            // 20+
            bonusLevel = (streak - 11); // 9, 10, 11, ...
        }

        // undoScoreCard can push streak below zero. For example, -3 gives level -1, which scores
        // nothing.
        if (bonusLevel < 0) {
            scoreDelta = 0;
            return;
        }

        scoreDelta = bonusLevel * scorePtsStreakStep;
        score += scoreDelta;
    }

    public void resetStreak() {
        streak = 0;
    }

    public override void resetScore() {
        base.resetScore();
        scoreFromCards = 0;
        scoreFromTime = 0;
        solvedCards = 0;
        solvedStacks = 0;
        streak = 0;
    }
}
