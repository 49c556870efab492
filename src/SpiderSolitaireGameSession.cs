/*
 * Tracks spider scoring on the shared GameSession score. It gives flat points for flipping a table
 * card, finishing a stack and finishing the game, plus a time bonus weighted by how few face-down
 * cards remain. Parameters come from addSolitaireParams or setDefaultParams. Undo goes through
 * undoScore, which restores a saved score rather than reversing each award.
 */
using UnityEngine;

public class SpiderSolitaireGameSession : GameSession
{
    private float scorePtsSolvedStackDefault = 200f;
    private float scorePtsGameDoneDefault = 200f;
    private float scorePtsTableFlipDefault = 50f;
    private float scorePtsTimeRemainDefault = 4;
    private float scorePtsUndoFlipCostDefault = 20f;

    private float scorePtsSolvedStack = 200f;
    private float scorePtsGameDone = 200f;
    private float scorePtsTableFlip = 50f;
    private float scorePtsTimeRemain = 4;
    private float scorePtsUndoFlipCost = 20f;
    public float scoreFromTime;
    /// <summary>
    /// Suit count. addSolitaireParams accepts any positive value and otherwise falls back to
    /// suitsDefault.
    /// </summary>
    public int suits = 1;

    public int suitsDefault = 1;
    public int solvedStacks = 0;

    public static new SpiderSolitaireGameSession ActiveGame
    {
        get { return GameSession.ActiveGame as SpiderSolitaireGameSession; }
        set { GameSession.ActiveGame = value; }
    }

    /// <summary>
    /// As in the other sessions, point values accept zero and fall back only when negative. The
    /// chosen round time is also written back into roundTimeDefault.
    /// </summary>
    public void addSolitaireParams(int paramSuits, float paramRoundTime, float paramScorePtsSolvedStack, float paramScorePtsGameDone,
           float paramScorePtsTableFlip, float paramScorePtsTimeRemain, float paramScorePtsUndoFlipCost)
    {
        suits = paramSuits > 0 ? paramSuits : suitsDefault;
        roundTime = roundTimeDefault = (paramRoundTime > 0) ? paramRoundTime : roundTimeDefault;
        scorePtsSolvedStack = paramScorePtsSolvedStack >= 0 ? paramScorePtsSolvedStack : scorePtsSolvedStackDefault;
        scorePtsGameDone = paramScorePtsGameDone >= 0 ? paramScorePtsGameDone : scorePtsGameDoneDefault;
        scorePtsTableFlip = paramScorePtsTableFlip >= 0 ? paramScorePtsTableFlip : scorePtsTableFlipDefault;
        scorePtsTimeRemain = paramScorePtsTimeRemain >= 0 ? paramScorePtsTimeRemain : scorePtsTimeRemainDefault;
        scorePtsUndoFlipCost = paramScorePtsUndoFlipCost >= 0 ? paramScorePtsUndoFlipCost : scorePtsUndoFlipCostDefault;
    }

    public void setDefaultParams()
    {
        if (!AppModel.SkillzEnabled)
        {
            roundTimeDefault = 600f;
        }
        suits = suitsDefault;
        roundTime = roundTimeDefault;
        scorePtsSolvedStack = scorePtsSolvedStackDefault;
        scorePtsGameDone = scorePtsGameDoneDefault;
        scorePtsTableFlip = scorePtsTableFlipDefault;
        scorePtsTimeRemain = scorePtsTimeRemainDefault;
        scorePtsUndoFlipCost = scorePtsUndoFlipCostDefault;
    }

    public float scoreCardTableFlip(Card card)
    {
        float pointsScored = scorePtsTableFlip;
        score = score + pointsScored;
        return pointsScored;
    }

    public float undoScoreCardTableFlip(Card card)
    {
        float pointsScored = scorePtsTableFlip;
        score = score - pointsScored;
        if (score < 0)
        {
            score = 0;
        }
        return pointsScored;
    }

    /// <summary>
    /// Also counts the stack in solvedStacks, which resetScore clears.
    /// </summary>
    public float scoreSolvedStack()
    {
        float pointsScored = scorePtsSolvedStack;
        solvedStacks += 1;
        score = score + pointsScored;
        return pointsScored;
    }

    public float scoreGameDone()
    {
        float pointsScored = scorePtsGameDone;
        score = score + pointsScored;
        return pointsScored;
    }

    /// <summary>
    /// Since 1 − (30 − n)/30 = n/30, the multiplier is 1 − (faceDownCards/30)³. For example, 15
    /// face-down cards give 1 − 0.125 = 0.875, so 100 seconds at 4 points yields 350. 0 face-down
    /// cards give the full amount, and 30 give nothing.
    /// </summary>
    public float computeTimeBonus(float timeRemain, float timeMax, int faceDownCards)
    {
        float pointsCoefficient = ((float)(30 - faceDownCards)) / 30f;
        float pointsPct = 1 - pointsCoefficient;
        float pointsAdjust = pointsPct * pointsPct * pointsPct;

        scoreFromTime = (1 - pointsAdjust) * ((float)timeRemain * (float)scorePtsTimeRemain);

        return scoreFromTime;
    }

    public float scoreBonusTime(float timeRemain, float timeMax, int faceDownCards)
    {
        scoreFromTime = computeTimeBonus(timeRemain, timeMax, faceDownCards);
        score += scoreFromTime;
        return scoreFromTime;
    }

    /// <summary>
    /// Resets score to the saved value, then charges scorePtsUndoFlipCost when didFlip is set,
    /// floored at 0. With defaults, a saved 300 with a flip gives 280.
    /// </summary>
    public void undoScore(float prevScore, bool didFlip)
    {
        score = prevScore;
        if (didFlip)
        {
            score = score - scorePtsUndoFlipCost;
            if (score < 0)
            {
                score = 0;
            }
        }
    }

    public override void resetScore()
    {
        base.resetScore();
        solvedStacks = 0;
        scoreFromTime = 0f;
    }

}
