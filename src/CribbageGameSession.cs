/*
 * Keeps a cribbage session's score and its configurable point values on top of GameSession.
 * addParams or setDefaultParams chooses the point values; each scoreX method then returns its
 * value and passes it to trackScoreStats. trackScoreStats adds that value to score, capped at
 * MaxPegScore, and splits it into pegging, hand or muggins tallies. The time, perfect and no-bust
 * bonuses are added to score directly and are not capped, and multiplyBaseScore swaps the capped
 * base points for a multiplied amount. markCount and undoCount save and restore score, scoreBase
 * and scoreHands around a hand count.
 */
using UnityEngine;
using System.Collections.Generic;

public class CribbageGameSession : GameSession
{
	public const int MaxPegScore = 71;

	/// <summary>
	/// Gives the shared session as this type, or null when the active session is some other kind of
	/// GameSession.
	/// </summary>
	public static CribbageGameSession ActiveGame
	{
		get
		{
			if (GameSession.ActiveGame is CribbageGameSession)
			{
				return (CribbageGameSession)GameSession.ActiveGame;
			}
			return null;
		}
		set
		{
			GameSession.ActiveGame = value;
		}
	}

	public enum PlayScoreType
	{
		PlayInvalid = 0,
		PlayNoScore,
		Play15,
		Play31,
		PlayPair,
		PlayRun,
		PlayLastCard
	}

	public struct PlayResult
	{
		public PlayScoreType type;
		public int count;

		public PlayResult(PlayScoreType newType)
		{
			type = newType;
			count = 0;
		}
		
		public PlayResult(PlayScoreType newType, int newCount)
		{
			type = newType;
			count = newCount;
		}
	}

	/// <summary>
	/// CribNoScore is -1 so the scoring kinds start at 0; scoreCribResult has no case for it, so
	/// such a result scores 0 and changes no tally.
	/// </summary>
	public enum CribScoreType
	{
		CribNoScore = -1,
		Crib15 = 0,
		CribPair,
		CribTrip,
		CribQuad,
		CribRun,
		CribFlush,
		CribNibs,
		CribNobs
	}

	/// <summary>
	/// The cards array always has five slots and numCards tells how many are in use; slots past
	/// numCards keep earlier values.
	/// </summary>
	public struct CribResult
	{
		public CribScoreType type;
		public int count;
		public int[] cards;
		public int numCards;

		public CribResult(CribScoreType newType)
		{
			type = newType;
			count = 0;
			numCards = 0;
			cards = new int[5];
			for (int i = 0; i < 5; i++)
			{
				cards[i] = 0;
			}
		}
		
		public CribResult(CribScoreType newType, int newCount)
		{
			type = newType;
			count = newCount;
			numCards = 0;
			cards = new int[5];
			for (int i = 0; i < 5; i++)
			{
				cards[i] = 0;
			}
		}

		public void setCards(int newCard)
		{
			numCards = 1;
            cards[0] = newCard;
        }

		public void setCards(int c1, int c2, int c3, int c4, int c5)
		{
			numCards = 5;
			cards[0] = c1;
			cards[1] = c2;
			cards[2] = c3;
			cards[3] = c4;
			cards[4] = c5;
		}

		public void setCards(Vector2Int newCards)
		{
			numCards = 2;
			cards[0] = newCards.x;
			cards[1] = newCards.y;
		}

		public void setCards(Vector3Int newCards)
		{
			numCards = 3;
			cards[0] = newCards.x;
			cards[1] = newCards.y;
			cards[2] = newCards.z;
		}

		public void setCards(Vector4Int newCards)
		{
			numCards = 4;
			cards[0] = newCards.a;
			cards[1] = newCards.b;
			cards[2] = newCards.c;
			cards[3] = newCards.d;
		}
		/// <summary>
		/// The list must hold at most five values, because cards has only five slots.
		/// </summary>
		public void setCards(List<int> newCards)
		{
			numCards = newCards.Count;
			for (int i = 0; i < numCards; i++)
			{
				cards[i] = newCards[i];
			}
		}
	}

	/// <summary>
	/// The fields ending in Default hold fallback values, and the fields without that suffix are
	/// the values in use; addParams and setDefaultParams copy from one set to the other.
	/// </summary>
	private float scorePts15Default = 2;
	private float scorePts31Default = 2;
	private float scorePtsLastCardDefault = 1;
	private float scorePtsRunDefault = 1;
	private float scorePtsPairDefault = 2;
	private float scorePtsTripleDefault = 6;
	private float scorePtsQuadDefault = 12;
	private float scorePtsFlushDefault = 1;
	private float scorePtsNibsDefault = 2;
	private float scorePtsNobsDefault = 1;
	private float scorePtsTimeRemainDefault = 5;
	private float scorePts15 = 2;
	private float scorePts31 = 2;
	private float scorePtsLastCard = 1;
	private float scorePtsRun = 1;
	private float scorePtsPair = 2;
	private float scorePtsTriple = 6;
	private float scorePtsQuad = 12;
	private float scorePtsFlush = 1;
	private float scorePtsNibs = 2;
	private float scorePtsNobs = 1;
	private float scorePtsTimeRemain = 5;
	/// <summary>
	/// The no-bust, perfect and multiplier values have no parameter and no default, so neither
	/// setup method changes them.
	/// </summary>
	private float scorePtsNoBust = 100;
	private float scorePtsPerfect = 1000;
	private float basePointMultiplier = 100;

	public float scoreBase = 0;
	public float scoreBonus = 0;
	public float scoreMuggins = 0;
	public float scorePegging = 0;
	public float scoreHands = 0;
	public float scoreFromTime = 0;
	public int solvedCards = 0;
	public int strikes = 0;
	public int stage = 0;
	public int stageMax = 4;

	public bool useLegacyTimeBonus;
	public bool useLegacyTimeBonusDefault;

	public List<PlayingCard> playedCards = new List<PlayingCard>();
	public int playedCardValue = 0;

	/// <summary>
	/// A negative parameter selects the matching default, so 0 is a valid setting that turns a
	/// scoring kind off. Round time instead needs a value above 0, so 0 also falls back to 300.
	/// </summary>
	public void addParams(float paramRoundTime, float paramPts15, float paramPts31, float paramPtsLastCard, float paramPtsRun, float paramPtsPair, float paramPtsTriple, 
		float paramPtsQuad, float paramPtsFlush, float paramPtsNibs, float paramPtsNobs, float paramPtsTimeRemain, int paramUseLegacyTimeBonus)
	{
		roundTimeDefault = 300;
		roundTime = (paramRoundTime > 0 ? paramRoundTime : roundTimeDefault);

		scorePts15 = (paramPts15 >= 0 ? paramPts15 : scorePts15Default);
		scorePts31 = (paramPts31 >= 0 ? paramPts31 : scorePts31Default);
		scorePtsLastCard = (paramPtsLastCard >= 0 ? paramPtsLastCard : scorePtsLastCardDefault);
		scorePtsRun = (paramPtsRun >= 0 ? paramPtsRun : scorePtsRunDefault);
		scorePtsPair = (paramPtsPair >= 0 ? paramPtsPair : scorePtsPairDefault);
		scorePtsTriple = (paramPtsTriple >= 0 ? paramPtsTriple : scorePtsTripleDefault);
		scorePtsQuad = (paramPtsQuad >= 0 ? paramPtsQuad : scorePtsQuadDefault);
		scorePtsFlush = (paramPtsFlush >= 0 ? paramPtsFlush : scorePtsFlushDefault);
		scorePtsNibs = (paramPtsNibs >= 0 ? paramPtsNibs : scorePtsNibsDefault);
		scorePtsNobs = (paramPtsNobs >= 0 ? paramPtsNobs : scorePtsNobsDefault);
		scorePtsTimeRemain = (paramPtsTimeRemain >= 0 ? paramPtsTimeRemain : scorePtsTimeRemainDefault);

		// A negative value uses the default, a positive value means true, and 0 means false.
		useLegacyTimeBonus = (paramUseLegacyTimeBonus >= 0 ? (paramUseLegacyTimeBonus > 0 ? true : false) : useLegacyTimeBonusDefault);
	}

	public void setDefaultParams()
	{
		roundTimeDefault = 300;
		roundTime = roundTimeDefault;
		scorePtsTimeRemain = scorePtsTimeRemainDefault;
		scorePts15 = scorePts15Default;
		scorePts31 = scorePts31Default;
		scorePtsLastCard = scorePtsLastCardDefault;
		scorePtsRun = scorePtsRunDefault;
		scorePtsPair = scorePtsPairDefault;
		scorePtsTriple = scorePtsTripleDefault;
		scorePtsQuad = scorePtsQuadDefault;
		scorePtsFlush = scorePtsFlushDefault;
		scorePtsNibs = scorePtsNibsDefault;
		scorePtsNobs = scorePtsNobsDefault;

		useLegacyTimeBonus = useLegacyTimeBonusDefault;
	}

	/// <summary>
	/// Hand and crib results are always scored as not pegging, so the points go to scoreHands or,
	/// with muggins, to scoreMuggins.
	/// </summary>
	public float scoreCribResult(CribResult res, bool muggins)
	{
		float scoreDiff = 0;
		switch (res.type)
		{
			case CribScoreType.Crib15:
				scoreDiff = score15(false, muggins);
				break;
			case CribScoreType.CribPair:
				scoreDiff = scorePair(false, muggins);
				break;
			case CribScoreType.CribTrip:
				scoreDiff = scoreTriple(false, muggins);
				break;
			case CribScoreType.CribQuad:
				scoreDiff = scoreQuad(false, muggins);
				break;
			case CribScoreType.CribRun:
				scoreDiff = scoreRun(false, muggins, res.count);
				break;
			case CribScoreType.CribFlush:
				scoreDiff = scoreFlush(false, muggins, res.count);
				break;
			case CribScoreType.CribNibs:
				scoreDiff = scoreNibs(false, muggins);
				break;
			case CribScoreType.CribNobs:
				scoreDiff = scoreNobs(false, muggins);
				break;
		}
		return scoreDiff;
	}

	public float score15(bool whilePegging = true, bool muggins = false)
	{
		float scorePts = scorePts15;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	public float score31(bool whilePegging = true, bool muggins = false)
	{
		float scorePts = scorePts31;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	public float scoreLastCard(bool whilePegging = true, bool muggins = false)
	{
		float scorePts = scorePtsLastCard;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	public float scorePair(bool whilePegging = true, bool muggins = false)
	{
		float scorePts = scorePtsPair;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	public float scoreTriple(bool whilePegging = true, bool muggins = false)
	{
		float scorePts = scorePtsTriple;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	public float scoreQuad(bool whilePegging = true, bool muggins = false)
	{
		float scorePts = scorePtsQuad;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	/// <summary>
	/// Runs and flushes score per card; for example a four-card run at the default 1 point gives 4.
	/// </summary>
	public float scoreRun(bool whilePegging, bool muggins, int len)
	{
		float scorePts = scorePtsRun * len;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	public float scoreFlush(bool whilePegging, bool muggins, int len)
	{
		float scorePts = scorePtsFlush * len;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	public float scoreNibs(bool whilePegging, bool muggins)
	{
		float scorePts = scorePtsNibs;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	public float scoreNobs(bool whilePegging, bool muggins)
	{
		float scorePts = scorePtsNobs;
		trackScoreStats(whilePegging, muggins, scorePts);
		return scorePts;
	}

	/// <summary>
	/// Muggins points go only to scoreMuggins and never change score. Any other points are added to
	/// score, and any amount past MaxPegScore is cut from the delta before it reaches the tallies.
	/// </summary>
	private void trackScoreStats(bool whilePegging, bool muggins, float delta)
	{
		if (muggins)
		{
			scoreMuggins += delta;
		}
		else
		{
			score += delta;
			// Example: score 68 plus 6 gives 74, so the delta becomes 6 - 3 = 3 and score is set
			// to 71. If score was already above 71 from a bonus, the delta drops below 0 and is
			// set to 0, and score is still set back to 71.
			if (score >= MaxPegScore)
			{
				delta -= (score - MaxPegScore);
				if (delta < 0)
				{
					delta = 0;
				}
				score = MaxPegScore;
			}

			scoreBase += delta;

			if (whilePegging)
			{
				scorePegging += delta;
			}
			else
			{
				scoreHands += delta;
			}
		}
	}

	private float computeSolvedCardScale()
	{
		// Gives the fraction of a 52-card deck that is solved, limited to 0..1; for example, 26
		// cards give 0.5.
		return Mathf.Clamp01(((float)solvedCards) / 52.0f);
	}

	/// <summary>
	/// timeMax does not enter the result. Example: 26 solved cards, 60 seconds left and 5 points
	/// per second give 0.5 × 60 × 5 = 150.
	/// </summary>
	public float computeTimeBonus(float timeRemain, float timeMax)
	{
		float solvedCardScale = computeSolvedCardScale();
		scoreFromTime = solvedCardScale * timeRemain * scorePtsTimeRemain;
		return scoreFromTime;
	}

	/// <summary>
	/// solvedCards must be set before the bonus is computed, because computeTimeBonus reads it. The
	/// bonus is added to score directly, so it is not capped and is not multiplied.
	/// </summary>
	public float scoreBonusTime(int cards, float timeRemain, float timeMax)
	{
		solvedCards = cards;
		scoreFromTime = computeTimeBonus(timeRemain, timeMax);
		score += scoreFromTime;
		return scoreFromTime;
	}

	public float scorePerfectGame()
	{
		float delta = scorePtsPerfect;
		// scoreBonus is replaced rather than added to, so if both bonuses are awarded, it holds
		// only the last one.
		scoreBonus = delta;
		score += delta;
		return delta;
	}

	public float scoreNoBustGame()
	{
		float delta = scorePtsNoBust;
		scoreBonus = delta;
		score += delta;
		return delta;
	}

	public float getScoreMultiplier()
	{
		return basePointMultiplier;
	}

	/// <summary>
	/// Takes scoreBase out of score and puts back scoreBase times the multiplier, then returns the
	/// gain. Example: score 80 with scoreBase 60 becomes 80 - 60 + 6000 = 6020, a gain of 5940.
	/// scoreBase itself stays the same, so each further call adds that gain again.
	/// </summary>
	public float multiplyBaseScore()
	{
		float beforeScore = score;

		score -= scoreBase;
		score += (scoreBase * basePointMultiplier);

		return (score - beforeScore);
	}

	private float countScore, countBase, countHands;

	/// <summary>
	/// Keeps the tallies at the start of a hand or crib count, so that undoing the count takes
	/// back the points it claimed before the same combinations can be claimed again.
	/// </summary>
	public void markCount()
	{
		countScore = score;
		countBase = scoreBase;
		countHands = scoreHands;
	}

	/// <summary>
	/// Restores the values saved by the most recent markCount; before any markCount, the saved
	/// values are 0. scorePegging and scoreMuggins are not restored.
	/// </summary>
	public void undoCount()
	{
		score = countScore;
		scoreBase = countBase;
		scoreHands = countHands;
	}

	public void scoreStrike()
	{
		strikes++;
	}

	public void nextStage()
	{
		stage++;
	}

	/// <summary>
	/// Only lowers score; a score at or below MaxPegScore is left unchanged.
	/// </summary>
	public void clampScoreToMaxPeg()
    {
		if (score > MaxPegScore)
        {
			score = MaxPegScore;
        }
    }

	/// <summary>
	/// Clears the tallies and progress counters but keeps the point settings, stageMax, playedCards
	/// and playedCardValue.
	/// </summary>
	public override void resetScore()
	{
		base.resetScore();
		scoreFromTime = 0;
		solvedCards = 0;
		scoreMuggins = 0;
		scorePegging = 0;
		scoreHands = 0;
		scoreBonus = 0;
		scoreBase = 0;
		strikes = 0;
		stage = 0;
	}
}
