/*
 * Loops a five-card show on the home screen. After a start delay the cards appear, and each cycle
 * does the same steps. It snaps the cards face down to a start point and paints them with a
 * randomly picked hand. It then deals them one by one to the up positions, flips them face up,
 * holds, flips them back and sends them to the end point. loadHands turns comma-separated strings
 * into per-card value and suit indices, and swapHands looks those indices up in the four per-suit
 * sprite arrays. Each HomeCard carries out its own moving, turning and flipping; this class only
 * schedules it.
 */
using System.Collections;
using UnityEngine;
using Sirenix.OdinInspector;

public class CribbageHomeCardAnimator : MonoBehaviour
{
    [FoldoutGroup("Refs")] [Title("Cards")]
    public HomeCard[] cards;
    [FoldoutGroup("Refs")] [Title("Card Faces")]
    public Sprite[] spriteC;
    [FoldoutGroup("Refs")]
    public Sprite[] spriteD;
    [FoldoutGroup("Refs")]
    public Sprite[] spriteH;
    [FoldoutGroup("Refs")]
    public Sprite[] spriteS;
    [FoldoutGroup("Refs")] [Title("Reference Positions")]
    public Transform referencePosStart;
    [FoldoutGroup("Refs")]
    public Transform referencePosEnd;
    [FoldoutGroup("Refs")]
    public Transform[] referencePosUp;
    /// <summary>
    /// Serialized so parsed hands show and persist in the inspector; cardVals and cardSuits run in
    /// parallel, one entry per card, and str keeps the source text.
    /// </summary>
    [System.Serializable]
    public class Hand
    {
        public string str;
        public int[] cardSuits;
        public int[] cardVals;
    }

    [FoldoutGroup("Settings")]
    public string[] handStrings;
    [FoldoutGroup("Settings")]
    public Hand[] hands;

    /// <summary>
    /// Rebuilds hands from handStrings, discarding the previous list. This runs as an inspector
    /// button, so hands must already hold at least one entry when Start calls swapHands, whose
    /// modulo divides by the hand count.
    /// </summary>
    [Button]
    public void loadHands()
    {
        int cnt = this.handStrings.Length;
        this.hands = new Hand[cnt];
        for (int i = 0;i < cnt;i++) {
            this.hands[i] = this.parseHand(this.handStrings[i]);
        }
        Debug.LogFormat("Found hands {0}", this.hands);
    }

    private Hand parseHand(string handName)
    {
        // Character 0 of each token is read as the value and character 1 as the suit, so any
        // padding around the commas shifts those positions.
        var split = handName.Split(',');
        int cnt = split.Length;
        var hand = new Hand();
        hand.str = handName;
        hand.cardSuits = new int[cnt];
        hand.cardVals = new int[cnt];
        for (int i = 0;i < cnt;i++) {
            var str = split[i];
            // The value is lowered by one to serve as a zero-based index into the per-suit sprite
            // arrays.
            hand.cardVals[i] = (int)Card.StringToVal(str[0]) - 1;
            hand.cardSuits[i] = (int)Card.StringToSuit(str[1]);
        }
        return hand;
    }
    private void Start()
    {
        // Sprites for hand 0 are assigned before the cards are hidden; because whichHand starts at
        // -1, this first call is never skipped.
        this.swapHands(0);
        int cnt = this.cards.Length;
        for (int i = 0;i < cnt;i++) {
            this.cards[i].gameObject.Deactivate();
        }
        StartCoroutine(this.animateLoop());
    }

    [FoldoutGroup("Animation")]
    public float startDelay = 2f;

    [FoldoutGroup("Animation")] [Title("Drawing")]
    public float drawDelayTime = 0.05f;
    [FoldoutGroup("Animation")] [Title("Flipping")]
    public float flipDelayTime = 0.05f;
    [FoldoutGroup("Animation")]
    public float flipStartDelay = 0.5f;
    [FoldoutGroup("Animation")] [Title("Showing")]
    public float showDelayTime = 3f;
    [FoldoutGroup("Animation")] [Title("Hiding")]
    public float flipHideDelay = 0.2f;
    [FoldoutGroup("Animation")]
    public float hideDelayTime = 0.1f;
    [FoldoutGroup("Animation")]
    public float loopDelayTime = 2f;
    /// <summary>
    /// Index of the hand whose sprites are on the cards; -1 means none yet.
    /// </summary>
    private int whichHand = -1;
    private IEnumerator animateLoop()
    {
        yield return new WaitForSeconds(this.startDelay);
        int cnt = this.cards.Length;
        for (int i = 0;i < cnt;i++) {
            this.cards[i].gameObject.Activate();
        }
        var loopDelay = new WaitForSeconds(this.loopDelayTime);
        int loops = 0;
        while (true) {
            // The reset is unanimated, so every card is face down at the start point before new
            // sprites go on. Integer Random.Range excludes its upper bound: with 4 hands the pick
            // is 0 to 3, and a repeat of the current hand keeps the sprites.
            this.resetCards();
            this.swapHands(UnityEngine.Random.Range(0, this.hands.Length));
            yield return this.animateShow();
            yield return this.animateHide();
            yield return loopDelay;
            loops++;
        }
    }

    private IEnumerator animateShow()
    {
        var drawDelay = new WaitForSeconds(this.drawDelayTime);
        var showDelay = new WaitForSeconds(this.showDelayTime);
        var flipDelay = new WaitForSeconds(this.flipDelayTime);
        // Cards are dealt from index 4 down to 0, each to its own referencePosUp slot, with
        // drawDelay between starts so the moves overlap; referencePosUp needs at least five
        // entries.
        for (int i = 4;i >= 0;i--) {
            this.cards[i].setTargetAngle(this.referencePosUp[i].eulerAngles.z, true);
            this.cards[i].setTargetPos(this.referencePosUp[i].position, true);
            yield return drawDelay;
        }
        yield return new WaitForSeconds(this.flipStartDelay);
        for (int i = 4;i >= 0;i--) {
            this.cards[i].flipFace(true, true);
            yield return flipDelay;
        }
        yield return showDelay;
    }
    private IEnumerator animateHide()
    {
        var flipDelay = new WaitForSeconds(this.flipDelayTime);
        // Flipping back runs from index 0 upward, the reverse of the reveal, waiting before each
        // flip.
        for (int i = 0;i < 5;i++) {
            yield return flipDelay;
            this.cards[i].flipFace(false, true);
        }
        yield return new WaitForSeconds(this.flipHideDelay);
        var drawDelay = new WaitForSeconds(this.hideDelayTime);
        for (int i = 4;i >= 0;i--) {
            this.cards[i].setTargetAngle(this.referencePosEnd.eulerAngles.z, true);
            this.cards[i].setTargetPos(this.referencePosEnd.position, true);
            yield return drawDelay;
        }
    }

    private void resetCards()
    {
        int cnt = this.cards.Length;
        for (int i = 0;i < cnt;i++) {
            this.cards[i].flipFace(false, false);
            this.cards[i].setTargetAngle(this.referencePosStart.eulerAngles.z, false);
            this.cards[i].setTargetPos(this.referencePosStart.position, false);
        }
    }
    private void swapHands(int newHand)
    {
        if (this.whichHand == newHand) {
            return;
        }
        int sz = this.hands.Length;
        // Only the first five cards are repainted, so cards and every hand need at least five
        // entries.
        this.whichHand = newHand % sz;
        var h = this.hands[this.whichHand];
        for (int i = 0;i < 5;i++) {
            this.cards[i].setSprite(this.getSpriteForCard(h.cardVals[i], h.cardSuits[i]));
        }
    }
    private Sprite getSpriteForCard(int valIndex, int suitIndex)
    {
        switch (suitIndex) {
            case (int)Card.Suit.Clubs:
                return this.spriteC[valIndex];
            case (int)Card.Suit.Diamonds:
                return this.spriteD[valIndex];
            case (int)Card.Suit.Hearts:
                return this.spriteH[valIndex];
            case (int)Card.Suit.Spades:
                return this.spriteS[valIndex];
            default:
                return null;
        }
    }
}
