/*
 * Scores a poker-themed solitaire session by turning each cleared stack of cards into points
 * according to its poker hand. A base value for the hand type, a bonus for its high card and any
 * kicker value are summed, then scaled by the multiplier for the current stage. Configuration
 * comes from addSolitaireParams or setDefaultParams, which copy either the caller's values or the
 * built-in defaults into the live scoring fields. Stage progress lives in stage and
 * cardsThisStage, and the stage counter decides which multiplier applies. At the end, a time bonus
 * scaled by how many of the 52 cards were solved is added to the same running score.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

/// <summary>
/// Extends GameSession with poker scoring. The inherited score field is the running total, and
/// resetScore clears both it and the per-hand statistics.
/// </summary>
public class PokerGameSession : GameSession
{
    public enum HandType
    {
        HighCard, OnePair, TwoPair, ThreeOfAKind, Straight, Flush, FullHouse, FourOfAKind, StraightFlush, RoyalFlush
    }

    /// <summary>
    /// This field has no initializer, so it is 0. setDefaultParams copies it into
    /// scorePtsHandHighCard, and addSolitaireParams never sets that field, so a High Card clear
    /// earns only its high-card bonus and kicker.
    /// </summary>
    private float scorePtsHandHighCardDefault;
	private float scoreMultiplierRound1Default = 1.0f;
    private float scoreMultiplierRound2Default = 1.0f;
    private float scoreMultiplierRound3Default = 1.25f;
    private float scoreMultiplierRound4Default = 1.50f;
    private float scorePtsHandOnePairDefault = 75.0f;
    private float scorePtsHandTwoPairDefault = 175.0f;
    private float scorePtsHandThreeOfAKindDefault = 300.0f;
    private float scorePtsHandStraightDefault = 500.0f;
    private float scorePtsHandFlushDefault = 700.0f;
    private float scorePtsHandFullHouseDefault = 900.0f;
    private float scorePtsHandFourOfAKindDefault = 2000.0f;
    private float scorePtsHandStraightFlushDefault = 3000.0f;
    private float scorePtsHandRoyalFlushDefault = 4000.0f;
    /// <summary>
    /// The fields from here on, without the Default suffix, are the live values that
    /// scoreStackClear and the time bonus read. The Default fields above are the fallbacks copied
    /// in when a parameter is rejected or defaults are requested.
    /// </summary>
    private float scorePtsHandHighCard;
    private float scoreMultiplierRound1 = 1.0f;
    private float scoreMultiplierRound2 = 1.0f;
    private float scoreMultiplierRound3 = 1.25f;
    private float scoreMultiplierRound4 = 1.50f;
    private float scorePtsHandOnePair = 75.0f;
    private float scorePtsHandTwoPair = 175.0f;
    private float scorePtsHandThreeOfAKind = 300.0f;
    private float scorePtsHandStraight = 500.0f;
    private float scorePtsHandFlush = 700.0f;
    private float scorePtsHandFullHouse = 900.0f;
    private float scorePtsHandFourOfAKind = 2000.0f;
    private float scorePtsHandStraightFlush = 3000.0f;
    private float scorePtsHandRoyalFlush = 4000.0f;

    /// <summary>
    /// The high-card bonus rises by 5 per rank, from 15 for Two to 75 for Ace. addSolitaireParams
    /// does not touch this table, so only setDefaultParams or the initializers set it.
    /// </summary>
    private float scorePtsHighTwoDefault = 15.0f;
    private float scorePtsHighThreeDefault = 20.0f;
    private float scorePtsHighFourDefault = 25.0f;
    private float scorePtsHighFiveDefault = 30.0f;
    private float scorePtsHighSixDefault = 35.0f;
    private float scorePtsHighSevenDefault = 40.0f;
    private float scorePtsHighEightDefault = 45.0f;
    private float scorePtsHighNineDefault = 50.0f;
    private float scorePtsHighTenDefault = 55.0f;
    private float scorePtsHighJackDefault = 60.0f;
    private float scorePtsHighQueenDefault = 65.0f;
    private float scorePtsHighKingDefault = 70.0f;
    private float scorePtsHighAceDefault = 75.0f;
    private float scorePtsHighTwo = 15.0f;

    private float scorePtsHighThree = 20.0f;

    private float scorePtsHighFour = 25.0f;

    private float scorePtsHighFive = 30.0f;

    private float scorePtsHighSix = 35.0f;

    private float scorePtsHighSeven = 40.0f;

    private float scorePtsHighEight = 45.0f;

    private float scorePtsHighNine = 50.0f;

    private float scorePtsHighTen = 55.0f;

    private float scorePtsHighJack = 60.0f;

    private float scorePtsHighQueen = 65.0f;

    private float scorePtsHighKing = 70.0f;

    private float scorePtsHighAce = 75.0f;

    /// <summary>
    /// Points earned per second of time remaining, before scaling by the share of solved cards.
    /// </summary>
    private float scorePtsTimeRemainDefault = 4.0f;
    private float scorePtsTimeRemain = 4.0f;
    // statistics that cannot be derived from logs
    public int[] scoredHands = new int[10];
    /// <summary>
    /// scoredHands counts clears per hand type and handScores sums their multiplied points. Both
    /// are indexed by (int)HandType, and their size of 10 matches the ten HandType members.
    /// </summary>
    public float[] handScores = new float[10];
    // round and stage
    public int stageMax = 4;
    public int cardsPerStage = 8;
    /// <summary>
    /// Set only by scoreBonusTime, and read by computeSolvedCardScale as a fraction of a 52-card
    /// deck.
    /// </summary>
    public int solvedCards;
    public int stage;
    public int cardsThisStage;

    // secondary attribute(s)
    public float scoreFromTime;

    /// <summary>
    /// Hides the base property with new, so callers get a typed session. If the active session is
    /// some other GameSession subtype, the getter yields null rather than throwing.
    /// </summary>
    public static new PokerGameSession ActiveGame {
        get
        {
            GameSession session = GameSession.ActiveGame;
            if (session is PokerGameSession)
            {
                return (PokerGameSession)session;
            }
            else
            {
                return null;
            }
        }
        set
        {
            GameSession.ActiveGame = value;
        }
    }

    /// <summary>
    /// Accepts an external configuration. Round time falls back to 180 when it is zero or negative.
    /// Every other value falls back to its default only when negative, so a value of 0 is kept: a
    /// zero multiplier scores nothing for that stage.
    /// </summary>
    public void addSolitaireParams(float paramRoundTime, float paramScorePtsTimeRemain
        , float paramScoreMultiplierRound1
        , float paramScoreMultiplierRound2
        , float paramScoreMultiplierRound3
        , float paramScoreMultiplierRound4
        , float paramScoreHandOnePair
        , float paramScoreHandTwoPair
        , float paramScoreHandThreeOfAKind
        , float paramScoreHandStraight
        , float paramScoreHandFlush
        , float paramScoreHandFullHouse
        , float paramScoreHandFourOfAKind
        , float paramScoreHandStraightFlush
        , float paramScoreHandRoyalFlush
        )
    {
        roundTimeDefault = 180;
        roundTime = paramRoundTime > 0 ? paramRoundTime : roundTimeDefault;

        scorePtsTimeRemain = paramScorePtsTimeRemain >= 0 ? paramScorePtsTimeRemain : scorePtsTimeRemainDefault;
        scoreMultiplierRound1 = paramScoreMultiplierRound1 >= 0f ? paramScoreMultiplierRound1 : scoreMultiplierRound1Default;
        scoreMultiplierRound2 = paramScoreMultiplierRound2 >= 0f ? paramScoreMultiplierRound2 : scoreMultiplierRound2Default;
        scoreMultiplierRound3 = paramScoreMultiplierRound3 >= 0f ? paramScoreMultiplierRound3 : scoreMultiplierRound3Default;
        scoreMultiplierRound4 = paramScoreMultiplierRound4 >= 0f ? paramScoreMultiplierRound4 : scoreMultiplierRound4Default;

	    //// Hand Scores
        scorePtsHandOnePair = paramScoreHandOnePair >= 0 ? paramScoreHandOnePair : scorePtsHandOnePairDefault;
        scorePtsHandTwoPair = paramScoreHandTwoPair >= 0 ? paramScoreHandTwoPair : scorePtsHandTwoPairDefault;
        scorePtsHandThreeOfAKind = paramScoreHandThreeOfAKind >= 0 ? paramScoreHandThreeOfAKind : scorePtsHandThreeOfAKindDefault;
        scorePtsHandStraight = paramScoreHandStraight >= 0 ? paramScoreHandStraight : scorePtsHandStraightDefault;
        scorePtsHandFlush = paramScoreHandFlush >= 0 ? paramScoreHandFlush : scorePtsHandFlushDefault;
        scorePtsHandFullHouse = paramScoreHandFullHouse >= 0 ? paramScoreHandFullHouse : scorePtsHandFullHouseDefault;
        scorePtsHandFourOfAKind = paramScoreHandFourOfAKind >= 0 ? paramScoreHandFourOfAKind : scorePtsHandFourOfAKindDefault;
        scorePtsHandStraightFlush = paramScoreHandStraightFlush >= 0 ? paramScoreHandStraightFlush : scorePtsHandStraightFlushDefault;
        scorePtsHandRoyalFlush = paramScoreHandRoyalFlush >= 0 ? paramScoreHandRoyalFlush : scorePtsHandRoyalFlushDefault;

    }

    /// <summary>
    /// Resets round time, the time-bonus rate, every multiplier, every hand value and the whole
    /// high-card table to their defaults. It covers more fields than addSolitaireParams, which
    /// leaves the high-card values alone.
    /// </summary>
    public void setDefaultParams()
    {
        roundTimeDefault = 180;
        roundTime = roundTimeDefault;

        scorePtsTimeRemain = scorePtsTimeRemainDefault;
        scoreMultiplierRound1 = scoreMultiplierRound1Default;
        scoreMultiplierRound2 = scoreMultiplierRound2Default;
        scoreMultiplierRound3 = scoreMultiplierRound3Default;
        scoreMultiplierRound4 = scoreMultiplierRound4Default;

        //// Hand Scores
        scorePtsHandHighCard = scorePtsHandHighCardDefault;
        scorePtsHandOnePair = scorePtsHandOnePairDefault;
        scorePtsHandTwoPair = scorePtsHandTwoPairDefault;
        scorePtsHandThreeOfAKind = scorePtsHandThreeOfAKindDefault;
        scorePtsHandStraight = scorePtsHandStraightDefault;
        scorePtsHandFlush = scorePtsHandFlushDefault;
        scorePtsHandFullHouse = scorePtsHandFullHouseDefault;
        scorePtsHandFourOfAKind = scorePtsHandFourOfAKindDefault;
        scorePtsHandStraightFlush = scorePtsHandStraightFlushDefault;
        scorePtsHandRoyalFlush = scorePtsHandRoyalFlushDefault;

        scorePtsHighAce = scorePtsHighAceDefault;
        scorePtsHighTwo = scorePtsHighTwoDefault;
        scorePtsHighThree = scorePtsHighThreeDefault;
        scorePtsHighFour = scorePtsHighFourDefault;
        scorePtsHighFive = scorePtsHighFiveDefault;
        scorePtsHighSix = scorePtsHighSixDefault;
        scorePtsHighSeven = scorePtsHighSevenDefault;
        scorePtsHighEight = scorePtsHighEightDefault;
        scorePtsHighNine = scorePtsHighNineDefault;
        scorePtsHighTen = scorePtsHighTenDefault;
        scorePtsHighJack = scorePtsHighJackDefault;
        scorePtsHighQueen = scorePtsHighQueenDefault;
        scorePtsHighKing = scorePtsHighKingDefault;
    }

    /// <summary>
    /// The total is (hand base + high-card bonus + positive kicker) times the stage multiplier.
    /// With defaults, a One Pair with King high and kicker 5 in stage 2 gives (75 + 70 + 5) × 1.25
    /// = 187.5. That result is added to the running score and to the per-hand statistics.
    /// </summary>
    public float scoreStackClear(HandType type, Card.Value highCard, int kickerValue)
    {
        float score;

        switch(type)
        {
            case HandType.HighCard:
                score = scorePtsHandHighCard;
                break;
            case HandType.OnePair:
                score = scorePtsHandOnePair;
                break;
            case HandType.TwoPair:
                score = scorePtsHandTwoPair;
                break;
            case HandType.ThreeOfAKind:
                score = scorePtsHandThreeOfAKind;
                break;
            case HandType.Straight:
                score = scorePtsHandStraight;
                break;
            case HandType.Flush:
                score = scorePtsHandFlush;
                break;
            case HandType.FullHouse:
                score = scorePtsHandFullHouse;
                break;
            case HandType.FourOfAKind:
                score = scorePtsHandFourOfAKind;
                break;
            case HandType.StraightFlush:
                score = scorePtsHandStraightFlush;
                break;
            case HandType.RoyalFlush:
                score = scorePtsHandRoyalFlush;
                break;
            default:
                score = 0.0f;
                break;
        }

        // This switch has no default case, so a value not listed here adds no high-card bonus.
        switch (highCard)
        {
            case Card.Value.Ace:
                score += scorePtsHighAce;
                break;
	        case Card.Value.Two:
                score += scorePtsHighTwo;
		        break;
            case Card.Value.Three:
                score += scorePtsHighThree;
                break;
            case Card.Value.Four:
                score += scorePtsHighFour;
                break;
	        case Card.Value.Five:
                score += scorePtsHighFive;
		        break;
	        case Card.Value.Six:
                score += scorePtsHighSix;
		        break;
	        case Card.Value.Seven:
                score += scorePtsHighSeven;
		        break;
	        case Card.Value.Eight:
                score += scorePtsHighEight;
		        break;
	        case Card.Value.Nine:
                score += scorePtsHighNine;
		        break;
	        case Card.Value.Ten:
                score += scorePtsHighTen;
		        break;
	        case Card.Value.Jack:
                score += scorePtsHighJack;
		        break;
	        case Card.Value.Queen:
                score += scorePtsHighQueen;
		        break;
	        case Card.Value.King:
                score += scorePtsHighKing;
		        break;

        }
        // The kicker is added as a raw number, with no table lookup. Zero or negative kickers are
        // ignored, and the kicker is still scaled by the multiplier below.
        if(kickerValue > 0)
        {
            score += kickerValue;
        }


        // The multiplier comes from the stage field at call time, so nextStage must run before the
        // first hand of a new stage is scored for that stage's multiplier to apply.
        float scoreMultiplier_value = getBonusForStage(stage);

        score *= scoreMultiplier_value;
        scoredHands[(int)type] += 1;
        handScores[(int)type] += score;
        // this.score is the inherited running total. The local variable named score shadows it
        // inside this method.
        this.score += score;

	    return score;
    }

    /// <summary>
    /// Maps stages 0–3 to the four round multipliers. Any other stage, including stage 4 and above
    /// or a negative value, returns a neutral 1.0.
    /// </summary>
    public float getBonusForStage(int which)
    {
        switch (which)
        {
            case 0:
                return scoreMultiplierRound1;
            case 1:
                return scoreMultiplierRound2;
            case 2:
                return scoreMultiplierRound3;
            case 3:
                return scoreMultiplierRound4;
            default:
                return 1.0f;
                
        }
    }

    /// <summary>
    /// Gives the share of a 52-card deck that has been solved, clamped to 0–1. For example, 26
    /// cards gives 0.5 and 60 cards still gives 1.
    /// </summary>
    private float computeSolvedCardScale()
    {
        return Mathf.Clamp01(solvedCards / 52.0f);
    }

    /// <summary>
    /// The bonus is the solved share × seconds remaining × points per second. With 26 solved cards,
    /// 60 seconds left and the default 4 points, that is 0.5 × 60 × 4 = 120. timeMax does not
    /// affect the result.
    /// </summary>
    public float computeTimeBonus(float timeRemain, float timeMax)
    {
        // ignore timeMax for now and just take timeRemain in seconds
        float scaleFactor = computeSolvedCardScale();
        scoreFromTime = scaleFactor * timeRemain * scorePtsTimeRemain;

        return scoreFromTime;
    }

    /// <summary>
    /// solvedCards must be stored before computeTimeBonus runs, because the bonus reads it. The
    /// bonus is then added to the running score. Calling this twice adds the bonus twice.
    /// </summary>
    public float scoreBonusTime(int cards, float timeRemain, float timeMax)
    {
        solvedCards = cards;
        scoreFromTime = computeTimeBonus(timeRemain, timeMax);

        score += scoreFromTime;

        return scoreFromTime;
    }


    /// <summary>
    /// Advances to the next stage and clears the per-stage card count. It returns true once stage
    /// reaches stageMax, which with the default of 4 happens on the fourth call after a reset.
    /// </summary>
    public bool nextStage()
    {
        stage++;
        cardsThisStage = 0;
        return stage >= stageMax;
    }

    /// <summary>
    /// Counts one card in the current stage. It returns true on the card that brings the count to
    /// cardsPerStage, which is the eighth card by default, and on any card after that.
    /// </summary>
    public bool scoreCardPlayed()
    {
        cardsThisStage++;
        return cardsThisStage >= cardsPerStage;
    }

    /// <summary>
    /// Clears the running totals, the stage counters and both statistics arrays. The configured
    /// scoring values and solvedCards are left unchanged.
    /// </summary>
    public override void resetScore()
    {
        base.resetScore();
        scoreFromTime = 0f;
        stage = 0;
        cardsThisStage = 0;
        for(int i = 0; i < 10; ++i)
        {
            scoredHands[i] = 0;
            handScores[i] = 0f;
        }
    }

    /// <summary>
    /// Gives a display name for each hand type. An undefined enum value yields an empty string.
    /// </summary>
    public static string ToString(HandType hand)
    {
        switch (hand)
        {
            case HandType.HighCard:
                return "High Card";
            case HandType.OnePair:
                return "One Pair";
            case HandType.TwoPair:
                return "Two Pair";
            case HandType.ThreeOfAKind:
                return "Three of a Kind";
            case HandType.Straight:
                return "Straight";
            case HandType.Flush:
                return "Flush";
            case HandType.FullHouse:
                return "Full House";
            case HandType.FourOfAKind:
                return "Four of a Kind";
            case HandType.StraightFlush:
                return "Straight Flush";
            case HandType.RoyalFlush:
                return "Royal Flush";
            default:
                return "";
        }
    }

    /// <summary>
    /// Builds a description of a hand. Most hand types use only high, but Two Pair and Full House
    /// read ranks directly from positions in cards.
    /// </summary>
    public static string HandString(HandType hand, Card.Value high, List<Card> cards)
    {
        switch (hand)
        {
            case HandType.HighCard:
                return Card.ToString(high) + " high";
            case HandType.OnePair:
                return "Pair of " + Card.ToString(high) + "s";
            case HandType.TwoPair:
                // Reads the first pair from cards[0] and the second from cards[2]. The list must
                // therefore hold at least three cards, grouped so each pair sits together.
                return "Two Pair, " + cards[0].ToString() + "s over " + cards[2].ToString() + "s";
            case HandType.ThreeOfAKind:
                return "Set of " + Card.ToString(high) + "s";
            case HandType.Straight:
                return "Straight to the " + Card.ToString(high);
            case HandType.Flush:
                return "Flush, " + Card.ToString(high) + " high";
            case HandType.FullHouse:
                // Reads the three-of-a-kind rank from cards[0] and the pair rank from cards[3].
                // The list must therefore hold at least four cards, with the three matching cards
                // first.
                return "Full House, " + cards[0].ToString() + "s over " + cards[3].ToString() + "s";
            case HandType.FourOfAKind:
                return "Quad " + Card.ToString(high) + "s";
            case HandType.StraightFlush:
                return "Straight Flush to the " + Card.ToString(high);
            case HandType.RoyalFlush:
                return "Royal Flush";
            default:
                return "";
        }
    }
}
