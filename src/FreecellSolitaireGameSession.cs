using UnityEngine;

//singleton instanced in ControlFreecellSolitaire only
public class FreecellSolitaireGameSession : GameSession
{
  public static new FreecellSolitaireGameSession ActiveGame
  {
    get
    {
      var session = GameSession.ActiveGame;
      if (session is FreecellSolitaireGameSession)
      {
        return (FreecellSolitaireGameSession)session;
      }
      return null;
    }
    set
    {
      GameSession.ActiveGame = value;
    }
  }
  /*
    SCORE PARAMETERS
  */
  //default values
  float scorePtsFoundationPerValueDefault = 10;
  float scorePtsFoundationPerFaceDefault = 20;
  float scorePtsTableToFoundationDefault;
  float scorePtsFreeToFoundationDefault;
  float scorePtsCardUnlockDefault = 20;
  float scorePtsTimeRemainDefault = 4;

  //active values (feed from specific puzzle JSON)
  float scorePtsFoundationPerValue = 10;
  float scorePtsFoundationPerFace = 20;
  float scorePtsTableToFoundation;
  float scorePtsFreeToFoundation;
  float scorePtsCardUnlock = 20;
  float scorePtsTimeRemain = 4;
  public float scoreFromTime; //how much time was worth, possible display?

  public void addSolitaireParams(float paramRoundTime, float paramScorePtsFoundationPerValue, float paramScorePtsFoundationPerFace, float paramScorePtsTableToFoundation, float paramScorePtsFreeToFoundation, float paramScorePtsCardUnlock, float paramScorePtsTimeRemain)
  {
      roundTime = roundTimeDefault = paramRoundTime                     > 0  ? paramRoundTime                     : roundTimeDefault;
      scorePtsFoundationPerValue = paramScorePtsFoundationPerValue    >= 0 ? paramScorePtsFoundationPerValue    : scorePtsFoundationPerValueDefault;
      scorePtsFoundationPerFace  = paramScorePtsFoundationPerFace     >= 0 ? paramScorePtsFoundationPerFace     : scorePtsFoundationPerFaceDefault;
      scorePtsTableToFoundation  = paramScorePtsTableToFoundation     >= 0 ? paramScorePtsTableToFoundation     : scorePtsTableToFoundationDefault;
      scorePtsFreeToFoundation   = paramScorePtsFreeToFoundation      >= 0 ? paramScorePtsFreeToFoundation      : scorePtsFreeToFoundationDefault;
      scorePtsCardUnlock         = paramScorePtsCardUnlock            >= 0 ? paramScorePtsCardUnlock            : scorePtsCardUnlockDefault;
      scorePtsTimeRemain         = paramScorePtsTimeRemain            >= 0 ? paramScorePtsTimeRemain            : scorePtsTimeRemainDefault;
  }

  public void setDefaultParams()
  {
#if UNITY_EDITOR
    //game only ends when there are no moves left, to test: dont wait for that
#else
    if (!AppModel.SkillzEnabled)
    {
      roundTimeDefault = 600;
    }
#endif
    roundTime = roundTimeDefault;
    scorePtsFoundationPerValue = scorePtsFoundationPerValueDefault;
    scorePtsFoundationPerFace = scorePtsFoundationPerFaceDefault;
    scorePtsTableToFoundation = scorePtsTableToFoundationDefault;
    scorePtsFreeToFoundation = scorePtsFreeToFoundationDefault;
    scorePtsCardUnlock = scorePtsCardUnlockDefault;
    scorePtsTimeRemain = scorePtsTimeRemainDefault;
  }

  float getFoundationScore(Card card)
  {
    switch (card.val)
    {
      case Card.Value.Jack:
      case Card.Value.Queen:
      case Card.Value.King:
      case Card.Value.Ace:
        return scorePtsFoundationPerFace;
      default:
        float val = 11 - (int)card.val;
        return scorePtsFoundationPerValue * val;
    }
  }

  public float scoreCardFreeToFoundation(Card card)
  {
    float thisScore = scorePtsFreeToFoundation + getFoundationScore(card);
    score += thisScore;
    return thisScore;
  }

  public float scoreCardFoundationToFree(Card card)
  {
    float thisScore = scorePtsFreeToFoundation + getFoundationScore(card);
    score -= thisScore;
    if (score < 0) score = 0;
    return thisScore;
  }

  public float scoreCardTableToFoundation(Card card)
  {
    float thisScore = scorePtsTableToFoundation + getFoundationScore(card);
    score += thisScore;
    return thisScore;
  }

  public float scoreCardFoundationToTable(Card card)
  {
    float thisScore = scorePtsTableToFoundation + getFoundationScore(card);
    score -= thisScore;
    if (score < 0) score = 0;
    return thisScore;
  }

  public float scoreCardUnlocked(int cards)
  {
    float thisScore = scorePtsCardUnlock * cards;
    score += thisScore;
    return thisScore;
  }

  public float computeTimeBonus(float timeRemain, float timeMax, int cardsInFoundation)//__greatly simplified
  {//returns bonus score
    float cardFactor = cardsInFoundation / 52f; //0-1, 0 cards shouldnt happen because its an impossible deal
    float cardFactor2 = (1 - cardFactor) * (1 - cardFactor);
    float cardFactor3 = (1 - cardFactor2);  // (0 .. 1)
    float timeScore = timeRemain * scorePtsTimeRemain;
    scoreFromTime = cardFactor3 * timeScore;
    return scoreFromTime;
  }

  public float scoreBonusTime(float timeRemain, float timeMax, int cardsInFoundation)
  {
    scoreFromTime = computeTimeBonus(timeRemain, timeMax, cardsInFoundation);
    score += scoreFromTime;
    return scoreFromTime;
  }



  public override void resetScore()
  {
    base.resetScore();
    scoreFromTime = 0;
  }

}
