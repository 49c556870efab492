/*
 * Keeps the scoring rules and running counters for one pyramid round, on top of the shared
 * GameSession score. addSolitaireParams or setDefaultParams fill the active point values, either
 * from caller input or from the paired Default fields. The scoring methods read only the active
 * values, so whichever of these calls ran last decides what each move is worth. Moves go through
 * scorePair and scoreWasteToHand, each with an undo partner. The bonus methods scoreGameDone,
 * scoreCardRemain and scoreBonusTime add to the score, and the last two scale by solvedCards out
 * of 28. resetScore clears the pyramid counters.
 */
using UnityEngine;

public class PyramidGameSession : GameSession {

    /// <summary>
    /// Fallback values. setDefaultParams copies each of these into its matching active field below.
    /// addSolitaireParams uses them when a caller passes a negative point value, or a non-positive
    /// draw count.
    /// </summary>
    private float scorePtsGameDoneDefault = 200f;
    private float scorePtsScoreWastePairDefault = 50;
    private float scorePtsScoreMixedPairDefault = 100;
    private float scorePtsScoreTablePairDefault = 150;
    private float scorePtsTimeRemainDefault = 4;
    private float scorePtsCardsRemainDefault = 50;
    private float scorePtsWasteToHandDefault = 50;
    private int freeRedrawsDefault = 3;

    private float scorePtsGameDone = 200f;
    private float scorePtsScoreWastePair = 50;
    private float scorePtsScoreMixedPair = 100;
    private float scorePtsScoreTablePair = 150;
    private float scorePtsTimeRemain = 4;
    private float scorePtsCardsRemain = 50;
    private float scorePtsWasteToHand = 50;
    /// <summary>
    /// Accumulates across scoreCardRemain calls until resetScore. scoreFromTime, by contrast, is
    /// overwritten each time the time bonus is computed.
    /// </summary>
    public float scoreFromCards;
    public float scoreFromTime;
    /// <summary>
    /// Number of waste-to-hand redraws allowed before scoreWasteToHand starts charging
    /// scorePtsWasteToHand.
    /// </summary>
    private int freeRedraws = 3;
    public int clearedStacks = 0;
    public int solvedCards = 0;

    public int drawCards = 3;
    public int drawCardsDefault = 3;
    public int redraws = 0;

    /// <summary>
    /// Typed view of the shared active session. Because of the as cast, the getter yields null when
    /// the active session is not a pyramid session.
    /// </summary>
    public static new PyramidGameSession ActiveGame
    {
        get { return GameSession.ActiveGame as PyramidGameSession; }
        set { GameSession.ActiveGame = value; }
    }


    public void addSolitaireParams(int paramDrawCards, float paramRoundTime,
           float paramScorePtsGameDone, float paramScorePtsScoreWastePair, float paramScorePtsScoreMixedPair,
           float paramScorePtsScoreTablePair, float paramScorePtsTimeRemain, float paramScorePtsCardsRemain, float paramScorePtsWasteToHand, int paramFreeRedraws)
    {
        // The round-time fallback is chosen first so that a non-positive paramRoundTime below
        // picks it up. It is 600 seconds when AppModel.SkillzEnabled is false and 240 when it is
        // true.
        if (!AppModel.SkillzEnabled)
        {
            roundTimeDefault = 600f;
        }
        else
        {
            roundTimeDefault = 240f;
        }
        drawCards = paramDrawCards > 0 ? paramDrawCards : drawCardsDefault;
        roundTime = (paramRoundTime > 0) ? paramRoundTime : roundTimeDefault;
        // Point values accept zero, so a caller can switch a rule off; only negative values fall
        // back. For example, a paramScorePtsWasteToHand of 0 makes every redraw free, while -1
        // restores the default of 50.
        scorePtsGameDone = paramScorePtsGameDone >= 0 ? paramScorePtsGameDone : scorePtsGameDoneDefault;
        scorePtsScoreWastePair = paramScorePtsScoreWastePair >= 0 ? paramScorePtsScoreWastePair : scorePtsScoreWastePairDefault;
        scorePtsScoreMixedPair = paramScorePtsScoreMixedPair >= 0 ? paramScorePtsScoreMixedPair : scorePtsScoreMixedPairDefault;
        scorePtsScoreTablePair = paramScorePtsScoreTablePair >= 0 ? paramScorePtsScoreTablePair : scorePtsScoreTablePairDefault;
        scorePtsTimeRemain = paramScorePtsTimeRemain >= 0 ? paramScorePtsTimeRemain : scorePtsTimeRemainDefault;
        scorePtsCardsRemain = paramScorePtsCardsRemain >= 0 ? paramScorePtsCardsRemain : scorePtsCardsRemainDefault;
        scorePtsWasteToHand = paramScorePtsWasteToHand >= 0 ? paramScorePtsWasteToHand : scorePtsWasteToHandDefault;
        freeRedraws = paramFreeRedraws >= 0 ? paramFreeRedraws : freeRedrawsDefault;
    }

    /// <summary>
    /// Restores every active value from its default, using the same Skillz-dependent round time as
    /// addSolitaireParams. Counters such as redraws are left to resetScore.
    /// </summary>
    public void setDefaultParams()
    {
        if (!AppModel.SkillzEnabled)
        {
            roundTimeDefault = 600f;
        }
        else
        {
            roundTimeDefault = 240f;
        }
        drawCards = drawCardsDefault;
        roundTime = roundTimeDefault;
        scorePtsGameDone = scorePtsGameDoneDefault;
        scorePtsScoreWastePair = scorePtsScoreWastePairDefault;
        scorePtsScoreMixedPair = scorePtsScoreMixedPairDefault;
        scorePtsScoreTablePair = scorePtsScoreTablePairDefault;
        scorePtsTimeRemain = scorePtsTimeRemainDefault;
        scorePtsCardsRemain = scorePtsCardsRemainDefault;
        scorePtsWasteToHand = scorePtsWasteToHandDefault;
        freeRedraws = freeRedrawsDefault;
    }

    public enum PairType {
        Waste,
        Mixed,
        Table
    };

    /// <summary>
    /// A single card can only score as Table or Waste, never Mixed. A card whose origin stack is a
    /// table stack counts as Table; anything else counts as Waste.
    /// </summary>
    public PairType getPairType(PlayingCard c1) {
        PairType pairType = PairType.Waste;
        if (c1.originStack.type == CardStack.StackType.Table) {
            pairType = PairType.Table;
        }
        return pairType;
    }

    /// <summary>
    /// Both cards from table stacks gives Table, exactly one gives Mixed, and neither gives Waste.
    /// </summary>
    public PairType getPairType(PlayingCard c1, PlayingCard c2) {
        PairType pairType = PairType.Waste;
        if (c1.originStack.type == CardStack.StackType.Table && c2.originStack.type == CardStack.StackType.Table) {
            pairType = PairType.Table;
        }
        else if (c1.originStack.type == CardStack.StackType.Table || c2.originStack.type == CardStack.StackType.Table) {
            pairType = PairType.Mixed;
        }
        return pairType;
    }

    /// <summary>
    /// Adds the pair's points to score and returns them. Leaving out the second card scores a lone
    /// card through the one-argument getPairType. With defaults, a table card matched with a waste
    /// card adds 100.
    /// </summary>
    public float scorePair(PlayingCard c1, PlayingCard c2=null) {
        PairType pairType;
        if(c2 == null) {
            pairType = getPairType(c1);
        }
        else {
            pairType = getPairType(c1, c2);
        }
        float pointsScored;
        switch (pairType) {
            case PairType.Table:
                pointsScored = scorePtsScoreTablePair;
                break;
            case PairType.Mixed:
                pointsScored = scorePtsScoreMixedPair;
                break;
            default:
                pointsScored = scorePtsScoreWastePair;
                break;
        }
        score += pointsScored;
        return pointsScored;
    }

    /// <summary>
    /// Subtracts the same amount scorePair would add for these cards and floors score at 0. Unlike
    /// scorePair, c2 has no default here and must be passed, possibly as null.
    /// </summary>
    public float undoScorePair(PlayingCard c1, PlayingCard c2) {
        PairType pairType;
        if (c2 == null) {
            pairType = getPairType(c1);
        }
        else {
            pairType = getPairType(c1, c2);
        }
        float pointsScored;
        switch (pairType) {
            case PairType.Table:
                pointsScored = scorePtsScoreTablePair;
                break;
            case PairType.Mixed:
                pointsScored = scorePtsScoreMixedPair;
                break;
            default:
                pointsScored = scorePtsScoreWastePair;
                break;
        }
        score -= pointsScored;
        if(score < 0) {
            score = 0;
        }
        return pointsScored;
    }

    public float scoreGameDone() {
        float pointsScored = scorePtsGameDone;
        score += pointsScored;
        return pointsScored;
    }

    public int freeDrawsLeft() {
        return freeRedraws - redraws;
    }

    /// <summary>
    /// Reports the charge for a paid redraw even while free redraws remain; scoreWasteToHand
    /// decides whether the charge applies.
    /// </summary>
    public float redrawCost() {
        return scorePtsWasteToHand;
    }

    /// <summary>
    /// Counts the redraw first, then charges only once the count passes freeRedraws. With 3 free
    /// redraws, the first three calls return 0. The fourth subtracts 50 (score floored at 0) and
    /// returns 50.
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
    /// Only the redraw counter steps back, and never below 0; score is left as it is.
    /// </summary>
    public void undoRedraw() {
        redraws = redraws - 1;
        if (redraws < 0) {
            redraws = 0;
        }
    }

    /// <summary>
    /// Fraction of 28 cards that are solved, clamped to 0..1. For example, 14 solved cards give
    /// 0.5, and 30 give 1.
    /// </summary>
    private float computeSolvedCardScale() {
        float cardScale = ((float)solvedCards) / 28f;
        cardScale = Mathf.Clamp01(cardScale);
        return cardScale;
    }

    /// <summary>
    /// With 14 solved cards and the default 50 points, this adds 25 to both score and
    /// scoreFromCards.
    /// </summary>
    public float scoreCardRemain() {
        float solvedCardsCoefficient = computeSolvedCardScale();

        float pointsScored = solvedCardsCoefficient * scorePtsCardsRemain;
        score += pointsScored;
        scoreFromCards += pointsScored;
        return pointsScored;
    }

    /// <summary>
    /// Bonus = solved fraction × seconds left × points per second. For example, 14 solved cards
    /// with 120 seconds left at 4 points gives 0.5 × 120 × 4 = 240. Sets scoreFromTime but leaves
    /// score unchanged.
    /// </summary>
    public float computeTimeBonus(float timeRemain, float timeMax) {
        float solvedCardsCoefficient = computeSolvedCardScale();

        scoreFromTime = solvedCardsCoefficient * timeRemain * scorePtsTimeRemain;

        return scoreFromTime;
    }

    /// <summary>
    /// Computes the same bonus and adds it to score. Calling it twice adds the bonus twice, while
    /// scoreFromTime holds only the last amount.
    /// </summary>
    public float scoreBonusTime(float timeRemain, float timeMax) {
        scoreFromTime = computeTimeBonus(timeRemain, timeMax);
        score += scoreFromTime;
        return scoreFromTime;
    }

    /// <summary>
    /// Clears the pyramid counters after the base reset; solvedCards is left unchanged.
    /// </summary>
    public override void resetScore() {
        base.resetScore();
        scoreFromCards = 0;
        scoreFromTime = 0f;
        redraws = 0;
        clearedStacks = 0;
    }
}
