/*
 * Fills three rows of card images (best hand this game, today and all time) with card sprites,
 * score labels and hand-type labels, then animates the rows in. setBestHand must run first: it
 * assigns the sprites, hides the three row parents and snaps every card to its start pose. show
 * then fades the view in and fans out each row in turn. The per-card angle and position arrays are
 * indexed by card slot, so each must be at least as long as the card image arrays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PokerSummaryBestHandView : MonoBehaviour
{
    public Sprite spriteBack;
    public Sprite[] spriteC;
    public Sprite[] spriteD;
    public Sprite[] spriteH;
    public Sprite[] spriteS;

    public GameObject bestGameParent;
    public GameObject bestTodayParent;
    public GameObject bestAlltimeParent;

    public float[] cardStartAng;
    public float[] cardEndAng;
    public Vector2[] cardStartPos;
    public Vector2[] cardEndPos;

    public float handSpreadSpeed = 0.4f;
    public float handSpreadDelay = 0.1f;
    public float handSpreadDelayStart = 0.1f;
    public Anims.Modes handSpreadMode = Anims.Modes.EaseOut;


    public Image[] bestCardsGame;
    public Image[] bestCardsToday;
    public Image[] bestCardsAlltime;

    public Text bestScoreGame;
    public Text bestScoreToday;
    public Text bestScoreAlltime;
    public Text bestTypeGame;
    public Text bestTypeToday;
    public Text bestTypeAlltime;

    /// <summary>
    /// Set through setAudioModel. animateCards plays the card sound through it, so it has to be
    /// assigned before show runs.
    /// </summary>
    SummaryAudioModel audioModel;
    public void setAudioModel(SummaryAudioModel newModel)
    {
        audioModel = newModel;
    }

    public void setBestHand(List<Card> handGame, List<Card> handToday, List<Card> handAlltime, int scoreGame, int scoreToday, int scoreAlltime, PokerGameSession.HandType handTypeGame, PokerGameSession.HandType handTypeToday, PokerGameSession.HandType handTypeAlltime)
    {
        // Only bestScoreGame is checked, and when it is assigned all three score labels are
        // written.
        if (bestScoreGame != null)
        {
            bestScoreGame.text = Formatter.commaSep(scoreGame);
            bestScoreToday.text = Formatter.commaSep(scoreToday);
            bestScoreAlltime.text = Formatter.commaSep(scoreAlltime);
        }

        bestTypeGame.text = PokerGameSession.ToString(handTypeGame);
        bestTypeToday.text = PokerGameSession.ToString(handTypeToday);
        bestTypeAlltime.text = PokerGameSession.ToString(handTypeAlltime);


        // Cards fill slots from the end: card i goes to slot 4 - i. A three-card hand in five
        // slots puts cards 0, 1 and 2 into slots 4, 3 and 2, and the next loop puts card backs
        // into slots 1 and 0.
        for (int i = 0; i < bestCardsGame.Length && i < handGame.Count; ++i)
            bestCardsGame[4 - i].sprite = getSprite(handGame[i]);
        for (int i = handGame.Count; i < bestCardsGame.Length; ++i)
            bestCardsGame[4 - i].sprite = spriteBack; 

        for (int i = 0; i < bestCardsToday.Length && i < handToday.Count; ++i)
            bestCardsToday[4 - i].sprite = getSprite(handToday[i]);
        for (int i = handToday.Count; i < bestCardsToday.Length; ++i)
            bestCardsToday[4 - i].sprite = spriteBack;


        for (int i = 0; i < bestCardsAlltime.Length && i < handAlltime.Count; ++i)
            bestCardsAlltime[4 - i].sprite = getSprite(handAlltime[i]);
        for (int i = handAlltime.Count; i < bestCardsAlltime.Length; ++i)
            bestCardsAlltime[4 - i].sprite = spriteBack;



        // Rows start hidden and at their start poses, so show can fade them in and fan them out
        // from there.
        Tools.Hide(bestGameParent);
        Tools.Hide(bestTodayParent);
        Tools.Hide(bestAlltimeParent);
        prepareCards(bestCardsGame);
        prepareCards(bestCardsToday);
        prepareCards(bestCardsAlltime);
    }

    /// <summary>
    /// Fades the whole view in, then starts each row's fan and fade and waits 0.3 seconds before
    /// the next row, so the rows appear in the order game, today, all time. The fan and fade
    /// coroutines run on their own; only the waits are yielded.
    /// </summary>
    public IEnumerator show()
    {
        float fadeSpeed = 0.0667f;
        var fanDelay = new WaitForSeconds(0.3f);
        yield return Anims.fadeIn(gameObject, 0.3f);
        animateCards(bestCardsGame, 0);
        StartCoroutine(Anims.fadeIn(bestGameParent, fadeSpeed));
        yield return fanDelay;
        animateCards(bestCardsToday, 1);
        StartCoroutine(Anims.fadeIn(bestTodayParent, fadeSpeed));
        yield return fanDelay;
        animateCards(bestCardsAlltime, 2);
        StartCoroutine(Anims.fadeIn(bestAlltimeParent, fadeSpeed));
        yield return fanDelay;
    }

    private void prepareCards(Image[] cardSet)
    {
        for (int i = 0; i < cardSet.Length; ++i)
        {
            cardSet[i].transform.localEulerAngles = new Vector3(0f, 0f, cardStartAng[i]);
            cardSet[i].transform.localPosition = cardStartPos[i];
        }
    }

    /// <summary>
    /// which is passed to the card sound call together with handSpreadDelayStart. Each card's fan
    /// gets a stagger that grows by handSpreadDelay per slot.
    /// </summary>
    private void animateCards(Image[] cardSet, int which)
    {
        audioModel.PlayDelayed(audioModel.cardFlop, which, handSpreadDelayStart);
        float delay = 0f;
        for (int i = 0; i < cardSet.Length; ++i)
        {
            StartCoroutine(animateCard(cardSet[i].transform, delay, cardStartAng[i], cardEndAng[i], cardStartPos[i], cardEndPos[i]));
            delay += handSpreadDelay;
        }
    }

    /// <summary>
    /// The first argument to Anims.interp grows with the stagger: with the defaults, slot 0 gets
    /// 0.4 and slot 4 gets 0.4 + 4 × 0.1 = 0.8. Each step lerps the z angle and the local position
    /// from start to end by the same fraction.
    /// </summary>
    private IEnumerator animateCard(Transform xf, float delay, float angStart, float andEnd, Vector3 posStart, Vector3 posEnd)
    {
        yield return Anims.interp(
            handSpreadSpeed + delay,
            handSpreadDelayStart,
            handSpreadMode,
            (float pct) =>
            {
                xf.transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(angStart, andEnd, pct));
                xf.transform.localPosition = Vector3.Lerp(posStart, posEnd, pct); ;
            }
        );
    }
    private Sprite getSprite(Card model)
    {
        // Card value minus one is the sprite index, so value 1 takes the first sprite of its suit.
        // Out-of-range values are logged and then clamped into 0..12 instead of throwing.
        int index = (int)model.val - 1;
        if (index < 0 || index >= 13)
        {
            Debug.LogFormat("Broke something with index {0}", index);
            index = Mathf.Clamp(index, 0, 12);
        }
        switch (model.suit)
        {
            case Card.Suit.Clubs: return spriteC[index];
            case Card.Suit.Diamonds: return spriteD[index];
            case Card.Suit.Hearts: return spriteH[index];
            case Card.Suit.Spades: return spriteS[index];
        }

        // A suit that none of the cases match gets the card back.
        return spriteBack;
    }


}
