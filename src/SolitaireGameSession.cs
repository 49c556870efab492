/*
 * Holds the point values and redraw counter for a solitaire round, adding to or subtracting from
 * the shared GameSession score. addSolitaireParams or setDefaultParams fill the active values.
 * Each move method adds its points, and its reverse method subtracts the same amount and floors
 * score at 0. Foundation moves add a card-dependent part from getFoundationScore on top of a flat
 * move value. scoreBonusTime adds a time bonus scaled by how many cards sit in foundations, and
 * resetScore clears the time bonus and redraws.
 */
using UnityEngine;

public class SolitaireGameSession : GameSession
{

    /// <summary>
    /// Has no initializer and is not set in this class, so it holds 0. A negative
    /// paramScorePtsTableToFoundation therefore leaves table-to-foundation moves with only their
    /// card-dependent part.
    /// </summary>
    float scorePtsTableToFoundationDefault;
    float scorePtsTableToFoundation;
    public float scoreFromTime;
    public int redraws;


    public int drawCards = 3;

    public int drawCardsDefault = 3;

    int freeRedraws = 3;
    /// <summary>
    /// Like minDeckMovesDefault, this starts at 0 unless it is assigned from outside.
    /// </summary>
    public int minCardsSolvedDefault;
    public int minDeckMovesDefault;

    public int minCardsSolved;
    public int minDeckMoves;

    private float scorePtsFoundationPerValueDefault = 10;
    private float scorePtsFoundationPerFaceDefault = 10;
    private float scorePtsWasteToFoundationDefault = 20;
    private float scorePtsWasteToTableDefault = 20;
    private float scorePtsTableFlipDefault = 20;
    private float scorePtsWasteToHandDefault = 20;
    private float scorePtsTimeRemainDefault = 4;
    public int freeRedrawsDefault = 3;

    private float scorePtsFoundationPerValue = 10;
    private float scorePtsFoundationPerFace = 10;
    private float scorePtsWasteToFoundation = 20;
    private float scorePtsWasteToTable = 20;
    private float scorePtsTableFlip = 20;
    private float scorePtsWasteToHand = 20;
    private float scorePtsTimeRemain = 4;
    /// <summary>
    /// Typed view of the shared active session; the getter yields null for any other session type.
    /// </summary>
    public static new SolitaireGameSession ActiveGame
    {
        get { return GameSession.ActiveGame as SolitaireGameSession; }
        set { GameSession.ActiveGame = value; }
    }

    public void addSolitaireParams(int paramDrawCards, float paramRoundTime, float paramScorePtsFoundationPerValue, float paramScorePtsFoundationPerFace,
           float paramScorePtsTableToFoundation, float paramScorePtsWasteToFoundation, float paramScorePtsWasteToTable,
           float paramScorePtsTableFlip, float paramScorePtsWasteToHand, float paramScorePtsTimeRemain, int paramFreeRedraws, int paramMinCardsSolved, int paramMinDeckMoves) {
        // The draw count must be positive; the other point values and counts accept zero and fall
        // back only when negative. Unlike the pyramid version, there is no Skillz check here: the
        // round-time fallback is whatever roundTimeDefault already holds.
        drawCards = (paramDrawCards > 0) ? paramDrawCards : drawCardsDefault;
        // Sets the round being played too, as the pyramid session does.
        roundTime = roundTimeDefault = (paramRoundTime > 0) ? paramRoundTime : roundTimeDefault;
        scorePtsFoundationPerValue = paramScorePtsFoundationPerValue >= 0 ? paramScorePtsFoundationPerValue : scorePtsFoundationPerValueDefault;
        scorePtsFoundationPerFace = paramScorePtsFoundationPerFace >= 0 ? paramScorePtsFoundationPerFace : scorePtsFoundationPerFaceDefault;
        scorePtsTableToFoundation = paramScorePtsTableToFoundation >= 0 ? paramScorePtsTableToFoundation : scorePtsTableToFoundationDefault;
        scorePtsWasteToFoundation = paramScorePtsWasteToFoundation >= 0 ? paramScorePtsWasteToFoundation : scorePtsWasteToFoundationDefault;
        scorePtsWasteToTable = paramScorePtsWasteToTable >= 0 ? paramScorePtsWasteToTable : scorePtsWasteToTableDefault;
        scorePtsTableFlip = paramScorePtsTableFlip >= 0 ? paramScorePtsTableFlip : scorePtsTableFlipDefault;
        scorePtsWasteToHand = paramScorePtsWasteToHand >= 0 ? paramScorePtsWasteToHand : scorePtsWasteToHandDefault;
        scorePtsTimeRemain = paramScorePtsTimeRemain >= 0 ? paramScorePtsTimeRemain : scorePtsTimeRemainDefault;
        freeRedraws = paramFreeRedraws >= 0 ? paramFreeRedraws : freeRedrawsDefault;
        minCardsSolved = paramMinCardsSolved >= 0 ? paramMinCardsSolved : minCardsSolvedDefault;
        minDeckMoves = paramMinDeckMoves >= 0 ? paramMinDeckMoves : minDeckMovesDefault;
    }

    /// <summary>
    /// Forces a 600-second round only when AppModel.SkillzEnabled is false. Otherwise the round
    /// keeps the roundTimeDefault already stored, which addSolitaireParams may have overwritten
    /// with its own round time.
    /// </summary>
    public void setDefaultParams()
    {
        if (!AppModel.SkillzEnabled)
        {
            roundTimeDefault = 600f;
        }
        drawCards = drawCardsDefault;
        roundTime = roundTimeDefault;
        scorePtsFoundationPerValue = scorePtsFoundationPerValueDefault;
        scorePtsFoundationPerFace = scorePtsFoundationPerFaceDefault;
        scorePtsTableToFoundation = scorePtsTableToFoundationDefault;
        scorePtsWasteToFoundation = scorePtsWasteToFoundationDefault;
        scorePtsWasteToTable = scorePtsWasteToTableDefault;
        scorePtsTableFlip = scorePtsTableFlipDefault;
        scorePtsWasteToHand = scorePtsWasteToHandDefault;
        scorePtsTimeRemain = scorePtsTimeRemainDefault;
        freeRedraws = freeRedrawsDefault;
        minCardsSolved = minCardsSolvedDefault;
        minDeckMoves = minDeckMovesDefault;
    }

    /// <summary>
    /// Ten, Jack, Queen and King each earn the flat scorePtsFoundationPerFace. Any other value
    /// earns scorePtsFoundationPerValue × (11 minus the value's numeric form). So a value
    /// converting to 9 earns 2 × 10 = 20 with defaults, and lower numeric values earn more.
    /// </summary>
    private float getFoundationScore(Card card)
    {
        float cardScorePts = 0;
        Card.Value cardValue = card.val;
        if (cardValue == Card.Value.Jack || cardValue == Card.Value.Queen ||
                cardValue == Card.Value.King || cardValue == Card.Value.Ten)
        {
            cardScorePts = scorePtsFoundationPerFace;
        }
        else
        {
            float cardValueNum = 11 - (float)card.val;
            cardScorePts = scorePtsFoundationPerValue * cardValueNum;
        }
        return cardScorePts;
    }

    /// <summary>
    /// With defaults, adds 20 plus the foundation score. scoreCardFoundationToWaste subtracts the
    /// same sum, so the pair cancels unless the floor at 0 was hit.
    /// </summary>
    public float scoreCardWasteToFoundation(Card card)
    {
        float pointsScored = scorePtsWasteToFoundation + getFoundationScore(card);
        score += pointsScored;
        return pointsScored;
    }
    public float scoreCardFoundationToWaste(Card card)
    {
        float pointsScored = scorePtsWasteToFoundation + getFoundationScore(card);
        score = score - pointsScored;
        if( score < 0)
        {
            score = 0;
        }
        return pointsScored;
    }

    /// <summary>
    /// Same shape as the waste move, but uses scorePtsTableToFoundation, which is 0 after
    /// setDefaultParams.
    /// </summary>
    public float scoreCardTableToFoundation(Card card)
    {
        float pointsScored = scorePtsTableToFoundation + getFoundationScore(card);
        score = score + pointsScored;
        return pointsScored;
    }

    public float scoreCardFoundationToTable(Card card)
    {
        float pointsScored = scorePtsTableToFoundation + getFoundationScore(card);
        score = score - pointsScored;
        if (score < 0)
        {
            score = 0;
        }
        return pointsScored;
    }

    /// <summary>
    /// A flat amount whatever the card. scoreCardTableToWaste subtracts it, with the 0 floor.
    /// </summary>
    public float scoreCardWasteToTable(Card card)
    {
        float pointsScored = scorePtsWasteToTable;
        score = score + pointsScored;
        return pointsScored;
    }

    public float scoreCardTableToWaste(Card card)
    {
        float pointsScored = scorePtsWasteToTable;
        score = score - pointsScored;
        if (score < 0)
        {
            score = 0;
        }
        return pointsScored;
    }

    /// <summary>
    /// Adds the flat flip value; undoScoreCardTableFlip takes it back, floored at 0.
    /// </summary>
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
    /// Goes negative once redraws passes freeRedraws: 5 redraws with 3 free gives -2.
    /// </summary>
    public int freeDrawsLeft()
    {
        return freeRedraws - redraws;
    }

    public int getRedraws()
    {
        return redraws;
    }

    /// <summary>
    /// Writes the counter directly with no range check, so a restored value skips the 0 floor that
    /// undoRedraw applies.
    /// </summary>
    public void setRedraws(int newVal)
    {
        redraws = newVal;
    }

    public float redrawCost()
    {
        return scorePtsWasteToHand;
    }

    /// <summary>
    /// Counts the redraw, then charges scorePtsWasteToHand only past the free allowance. With 3
    /// free, the fourth call subtracts 20 by default and returns 20; earlier calls return 0.
    /// </summary>
    public float scoreWasteToHand()
    {
        float pointsScored = 0;
        redraws = redraws + 1;
        if (redraws > freeRedraws)
        {
            pointsScored = scorePtsWasteToHand;
            score = score - pointsScored;
            if (score < 0)
            {
                score = 0;
            }
        }
        return pointsScored;
    }

    /// <summary>
    /// Steps the counter back, not below 0, without refunding any charge.
    /// </summary>
    public void undoRedraw()
    {
        redraws = redraws - 1;
        if (redraws < 0)
        {
            redraws = 0;
        }
    }

    /// <summary>
    /// The multiplier is 1 − (1 − cards/52)³, so it rises steeply with foundation progress. With 26
    /// cards it is 1 − 0.5³ = 0.875, so 100 seconds left at 4 points gives 350. 0 cards give 0, and
    /// 52 give the full 400. Only scoreFromTime is set.
    /// </summary>
    public float computeTimeBonus(float timeRemain, float timeMax, int cardsInFoundation) {

        float pointsCoefficient = (cardsInFoundation) / (52f);
        float pointsPct = 1 - pointsCoefficient;
        float pointsAdjust = pointsPct * pointsPct * pointsPct;

        scoreFromTime = (1 - pointsAdjust) * ((float)timeRemain * (float)scorePtsTimeRemain);

        return scoreFromTime;
    }

    /// <summary>
    /// Adds the computed bonus to score on every call.
    /// </summary>
    public float scoreBonusTime(float timeRemain, float timeMax, int cardsInFoundation) {
        scoreFromTime = computeTimeBonus(timeRemain, timeMax, cardsInFoundation);
        score += scoreFromTime;
        return scoreFromTime;
    }

    public override void resetScore() {
        base.resetScore();
        scoreFromTime = 0f;
        redraws = 0;
    }
}
