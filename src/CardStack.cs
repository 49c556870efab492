/*
 * Holds an ordered pile of PlayingCard objects and decides, by its Rule, which cards may be
 * dropped on it or lifted from it. It then lays the pile out according to its StackStyle. Mutating
 * methods change `cards`, call updateStackOffsets to refit the current spacing, then call
 * updateCards, which asks nthPosition for each card's target pose, pushes it to the card and
 * stretches the stack shadow. updateCardSize must run with the real card size before offsets are
 * meaningful, since it turns percentage settings into pixel spacing. Request methods only set
 * flags that LateUpdate consumes once per frame. An optional gap list shifts cards that sit after
 * placeholder indices.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System;

public class CardStack : MonoBehaviour
{
    /// <summary>
    /// Picks the test used by canAdd and canPickup; CribbageHand has no case in canAdd, so adding
    /// to it falls through to false, while Random and Poker accept any card.
    /// </summary>
    public enum Rule
    {
        SuitInOrderAK,
        SuitInOrderKA,
        AlternatingColors,
        OnlyOne,
        Random,
        Blackjack,
        Poker,
        CribbageHand,
    }

    /// <summary>
    /// Flat puts every card on the base point; Horizontal and Vertical step cards along one axis
    /// with separate spacing after face-up and face-down cards; Fan spreads cards across the
    /// container width and can tilt them.
    /// </summary>
    public enum StackStyle
    {
        Flat,
        Horizontal,
        Vertical,
        Fan,
    }

    public enum StackType
    {
        Unknown,
        Hand,
        Waste,
        Foundation,
        Table,
        Free
    }

    [FoldoutGroup("Settings")]
    public Rule rule;
    [FoldoutGroup("Settings")]
    public bool allowAnyRoot = false;
    [FoldoutGroup("Settings")]
    public StackStyle style;
    [FoldoutGroup("Settings")]
    public bool stackReverse = false;
    [FoldoutGroup("Settings")]
    public bool reverseIndices = false;

    /// <summary>
    /// Layout params are percentages of the card's width (H) or height (V); updateCardSize clamps
    /// each to 0..100 percent and converts it to pixels. "Up" values are the spacing after a
    /// face-up card, "Down" values the spacing after a face-down card.
    /// </summary>
    [FoldoutGroup("Settings"), Title("Layout params", null, TitleAlignments.Left, true, true)]
    public float offsetUpH = 30f;
    [FoldoutGroup("Settings")]
    public float offsetDownH = 10f;
    [FoldoutGroup("Settings")]
    public float offsetUpV = 40f;
    [FoldoutGroup("Settings")]
    public float offsetDownV = 10f;

    /// <summary>
    /// Pixel spacing derived by updateCardSize; the *Cur pair holds the spacing actually used after
    /// updateStackOffsets shrinks it to fit, and stackSizeMax is the vertical room left once a full
    /// card height is reserved.
    /// </summary>
    protected float cardOffsetUpH = 10f;
    protected float cardOffsetUpV = 30f;
    protected float cardOffsetUpHCur = 10f;
    protected float cardOffsetUpVCur = 30f;
    protected float stackSizeMax = 500f;
    protected float cardOffsetDownH = 5f;
    protected float cardOffsetDownV = 5f;
    
    /// <summary>
    /// Fraction of the face-up horizontal spacing added per gap in nthPosition; with 0.5, two gaps
    /// before a card shift it by one full face-up step.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float gapSize = 0.5f;
    [FoldoutGroup("Settings")]
    public Vector3 baseOffsetH = Vector3.zero;
    [FoldoutGroup("Settings")]
    public Vector3 baseOffsetV = Vector3.zero;
    /// <summary>
    /// Local point in cardTransform where the first card sits; updateCardSize overwrites it with
    /// baseOffsetV.
    /// </summary>
    [FoldoutGroup("Settings")]
    public Vector3 baseOffset = Vector3.zero;

    /// <summary>
    /// In Fan style a tilted card is lowered by (1 - cos angle) * stackRadius, so outer cards sit
    /// lower along an arc.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float stackRadius = 20f;
    /// <summary>
    /// Vertical stacks keep full face-up spacing until the face-up count exceeds this number.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int freeStackCards = 6;
    [FoldoutGroup("Settings")]
    public int maxStackCards = 20;
    /// <summary>
    /// Extra horizontal spacing added on top of the fitted fan spacing.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float cardSpace = 0f;

    /// <summary>
    /// These are added to the matching layout percentages only when SmartCanvas.useSafeArea()
    /// returns true.
    /// </summary>
    [HeaderAttribute("iPhoneX adjustments")]
    [FoldoutGroup("Settings")]
    public float offsetUpHX;
    [FoldoutGroup("Settings")]
    public float offsetDownHX;
    [FoldoutGroup("Settings")]
    public float offsetUpVX;
    [FoldoutGroup("Settings")]
    public float offsetDownVX;

    /// <summary>
    /// Awake reassigns mTransform to this object's transform; cardTransform is the frame card
    /// positions are computed in and falls back to mTransform.
    /// </summary>
    [FoldoutGroup("Refs")]
    public Transform mTransform;
    [FoldoutGroup("Refs")]
    public Transform cardTransform;

    // max displayed cards
    [FoldoutGroup("Settings")]
    public int maxVisibleCards;

    /// <summary>
    /// Per-card tilt: around Y for face-up Horizontal cards, around X for face-up Vertical cards,
    /// and the angle step between neighbours around Z in Fan style.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float stackAngle = 0;
    [FoldoutGroup("Settings")]
    public StackType type;
    [FoldoutGroup("Refs")]
    public Image backgroundH;
    [FoldoutGroup("Refs")]
    public Image backgroundV;

    /// <summary>
    /// Index 0 is the bottom card and the last index is the top; this class never allocates the
    /// list.
    /// </summary>
    public List<PlayingCard> cards;
    /// <summary>
    /// Card indices at which a placeholder gap is inserted, kept sorted by addGap; null unless
    /// hasGaps was set at Awake, in which case all gap calls do nothing.
    /// </summary>
    private List<int> gaps;
    [FoldoutGroup("Settings")]
    public bool hasGaps = false;
    [FoldoutGroup("Settings")]
    public bool moveable;
    
    [FoldoutGroup("Settings"), Title("Shadows", null, TitleAlignments.Left, true, true)]
    public bool showShadowFaceUp = true;
    [FoldoutGroup("Settings")]
    public bool showShadowFaceDown;
    [FoldoutGroup("Settings")]
    public bool showShadowOnTopmost;
    /// <summary>
    /// With showShadowOnTopmost, only this many cards from the top get a shadow, regardless of face
    /// state.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int topmostCount;

    /// <summary>
    /// updateCards stretches this shadow's height from its base size down to the top card and hides
    /// it when the stack is empty.
    /// </summary>
    [FoldoutGroup("Settings")]
    public RectTransform stackShadow;
    /// <summary>
    /// updateShadow sets the anchor to fixed + localPosition * relative; a stack at (200, -400)
    /// gives (-15 + 2, 0 - 8) = (-13, -8).
    /// </summary>
    [FoldoutGroup("Settings")]
    public Vector2 stackShadowFixedOffset = new Vector2(-15, 0);
    [FoldoutGroup("Settings")]
    public Vector2 stackShadowRelativeOffset = new Vector2(0.01f, 0.02f);

    /// <summary>
    /// Captured from the shadow's rect and used as the starting size that updateCards extends.
    /// </summary>
    private Vector2 stackShadowBaseSize;
    
    /// <summary>
    /// The shadow's base size must be read here before any updateCards resizes it, and the gap list
    /// is created only here, so hasGaps decides once whether gaps are tracked.
    /// </summary>
    private void Awake()
    {
        mTransform = transform;
        if (null == cardTransform)
            cardTransform = mTransform;
        if (hasGaps)
            gaps = new List<int>();
        if (stackShadow)
        {
            stackShadow.gameObject.SetActive(false);
            setStackShadowBaseSize();
        }
    }

    /// <summary>
    /// A card 100 wide with offsetUpH 30 gives a 30-pixel face-up step; percentages over 100 clamp
    /// to one full card. The current offsets are reset to the unfitted values, so
    /// updateStackOffsets must run afterwards to refit a long stack.
    /// </summary>
    public void updateCardSize(Vector2 cardSize)
    {
        if (SmartCanvas.useSafeArea())
        {
            cardOffsetUpH = cardSize.x * Mathf.Clamp01((offsetUpH + offsetUpHX)/100);
            cardOffsetDownH = cardSize.x * Mathf.Clamp01((offsetDownH + offsetDownHX) / 100);
            cardOffsetUpV = cardSize.y * Mathf.Clamp01((offsetUpV + offsetUpVX) / 100);
            cardOffsetDownV = cardSize.y * Mathf.Clamp01((offsetDownV + offsetDownVX) / 100);
        }
        else
        {
            cardOffsetUpH = cardSize.x * Mathf.Clamp01(offsetUpH / 100);
            cardOffsetDownH = cardSize.x * Mathf.Clamp01(offsetDownH / 100);
            cardOffsetUpV = cardSize.y * Mathf.Clamp01(offsetUpV / 100);
            cardOffsetDownV = cardSize.y * Mathf.Clamp01(offsetDownV / 100);
        }
        cardOffsetUpHCur = cardOffsetUpH;
        cardOffsetUpVCur = cardOffsetUpV;
        baseOffset = baseOffsetV;
    }

    /// <summary>
    /// Call again if the shadow's rect changes, since updateCards only adds height to this base.
    /// </summary>
    public void setStackShadowBaseSize()
    {
        if (null == stackShadow)
            return;
        stackShadowBaseSize = stackShadow.rect.size;
    }

    /// <summary>
    /// Reserves one card height from the table so the last card of a vertical stack still fits
    /// inside the table.
    /// </summary>
    public void updateCardSize(Vector2 cardSize, Rect tableRect)
    {
        updateCardSize(cardSize);
        stackSizeMax = tableRect.height - cardSize.y;
    }

    public int numCards()
    {
        return cards.Count;
    }

    public int numCardsUp()
    {
        int up = 0;
        foreach (PlayingCard card in cards)
        {
            if (card.faceUp)
                up++;
        }
        return up;
    }

    public int numCardsDown()
    {
        int down = 0;
        foreach (PlayingCard card in cards)
        {
            if (!card.faceUp)
                down++;
        }
        return down;
    }

    public Vector3 getPosition()
    {
        return cardTransform.position;
    }

    /// <summary>
    /// Casts mTransform to RectTransform, so the stack object must carry one.
    /// </summary>
    public Vector2 getSize()
    {
        return ((RectTransform)mTransform).rect.size;
    }

    /// <summary>
    /// Bottom card's rect size scaled by its lossyScale; an empty stack yields zero, which makes
    /// forceStackOffsets treat any count as fitting.
    /// </summary>
    public Vector2 getCardSize()
    {
        if (cards.Count > 0)
        {
            Vector2 size = cards[0].getSize();
            Vector3 scale = cards[0].mTransform.lossyScale;
            size.x *= scale.x;
            size.y *= scale.y;
            return size;
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Plain sum of each card's BlackjackValue; canAdd's Blackjack rule uses this rather than
    /// blackjackSum.
    /// </summary>
    public int lowestSum()
    {
        int sum = 0;
        for (var i = 0; i < cards.Count; i++)
        {
            sum += cards[i].model.BlackjackValue;
        }
        return sum;
    }

    public int blackjackSum()
    {
        bool hasPromotedAce;
        return blackjackSum(out hasPromotedAce);
    }

    /// <summary>
    /// Counts every ace as 1, then promotes one ace by 10 if that keeps the total at or below 21.
    /// Ace+7 gives 8, promoted to 18; Ace+Ace+9 gives 11, promoted to 21; Ace+6+8 stays 15 with
    /// hasPromotedAce false.
    /// </summary>
    public int blackjackSum(out bool hasPromotedAce)
    {
        int aces = 0;
        int sum = 0;
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].model.val == Card.Value.Ace)
            {
                aces++;
                sum++;
            }
            else
            {
                sum += cards[i].model.BlackjackValue;
            }
        }
        if (aces > 0 && sum <= 11)
        {
            hasPromotedAce = true;
            sum += 10;
        }
        else
        {
            hasPromotedAce = false;
        }
        return sum;
    }

    /// <summary>
    /// Checks whether the stack can currently add the given card (depending on the stack rule)
    /// </summary>
    public bool canAdd(PlayingCard card)
    {
        // Compares against the current top card without removing it; an empty stack takes the root
        // case.
        PlayingCard topMost = topCard(false);
        int bot, top;
        switch (rule)
        {
            case Rule.SuitInOrderAK:
                if (null == topMost)
                {
                    if (allowAnyRoot || card.model.val == Card.Value.Ace) return true;
                }
                else
                {
                    if (topMost.model.suit != card.model.suit) return false;
                    bot = (int)topMost.model.val;
                    // The next value is found by enum ordinal plus one, so a 5 of hearts on top
                    // accepts only the card whose Value ordinal follows it in hearts.
                    if (card.model.val == (Card.Value)(bot + 1)) return true;
                }
                break;
            case Rule.SuitInOrderKA:
                if (null == topMost)
                {
                    if (allowAnyRoot || card.model.val == Card.Value.King) return true;
                }
                else
                {
                    if (topMost.model.suit != card.model.suit) return false;
                    bot = (int)topMost.model.val;
                    if (card.model.val == (Card.Value)(bot - 1)) return true;
                }
                break;
            case Rule.AlternatingColors:
                if (null == topMost)
                {
                    if (allowAnyRoot || card.model.val == Card.Value.King) return true;
                }
                else
                {
                    // A face-down top card blocks every drop on an alternating-colour stack.
                    if (!topMost.faceUp)
                    {
                        Debug.Log("BADBAD FACEDOWN!!! ");
                        return false;
                    }
                    if (topMost.model.suitColor == card.model.suitColor) return false;
                    bot = (int)topMost.model.val;
                    // Colour must differ and value must be one lower, e.g. a black 8 accepts a red
                    // 7.
                    if (card.model.val == (Card.Value)(bot - 1)) return true;
                }
                break;
            case Rule.OnlyOne:
                return (topMost == null);
            case Rule.Random:
                return true;
            case Rule.Blackjack:
                    // Refuses a card that would push the plain sum past 21; a sum of 15 accepts a
                    // 6 but not a 7.
                    int sum = lowestSum();
                    int add = card.model.BlackjackValue;
                    return (sum + add <= 21);
            case Rule.Poker:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Lifting a card also lifts every card above it, so for the sequenced rules the run from this
    /// card to the top must itself be valid. For AlternatingColors, red 9, black 8, red 7 can be
    /// lifted from the 9, while red 9, red 8 cannot. Non-moveable stacks and face-down cards are
    /// always refused.
    /// </summary>
    public bool canPickup(PlayingCard card)
    {
        if (!moveable) return false;
        if (!card.faceUp) return false;

        int move;
        int bot;
        Card.SuitColor color;
        switch (rule)
        {
            case Rule.SuitInOrderKA:
                if (isTop(card)) return true;
                move = cards.IndexOf(card);
                if (move >= 0)
                {
                    bot = (int)card.model.val;
                    Card.Suit suit = card.model.suit;
                    for (int i = move + 1; i < cards.Count; i++)
                    {
                        Card m = cards[i].model;
                        int itVal = (int)m.val;
                        if (m.suit != suit || itVal != bot - 1) return false;
                        bot = (int)m.val;
                    }
                    return true;
                }
                // Reached only when the card is not in this stack, which returns false.
                break;
            case Rule.AlternatingColors:
                if (isTop(card)) return true;
                if (!card.faceUp) return false;
                move = cards.IndexOf(card);
                if (move >= 0)
                {
                    bot = (int)card.model.val;
                    color = card.model.suitColor;
                    for (int i = move + 1; i < cards.Count; i++)
                    {
                        Card m = cards[i].model;
                        int itVal = (int)m.val;
                        if (m.suitColor == color || itVal != bot - 1) return false;
                        bot = (int)m.val;
                        color = m.suitColor;
                    }
                    return true;
                }
                break;
            // CribbageHand lets any face-up card be taken from anywhere; every other rule,
            // including SuitInOrderAK, allows only the top card.
            case Rule.CribbageHand:
                return true;
            default:
                return isTop(card);
        }
        return false;
    }

    public void clearGaps()
    {
        if (null != gaps)
        {
            gaps.Clear();
        }
    }

    /// <summary>
    /// Defaults to cards.Count, the slot for the next card added. Duplicates are kept, and each one
    /// adds another gap step in nthPosition.
    /// </summary>
    public void addGap(int atIndex = -1)
    {
        if (null == gaps) return;
        if (atIndex < 0) atIndex = cards.Count;
        gaps.Add(atIndex);
        gaps.Sort();
    }

    /// <summary>
    /// Removes every gap recorded at that index; gaps at higher indices keep their values.
    /// </summary>
    private void removeGap(int cardIndex)
    {
        if (null == gaps) return;
        for (int i = gaps.Count - 1; i >= 0; i--)
        {
            if (gaps[i] == cardIndex)
                gaps.RemoveAt(i);
        }
    }

    /// <summary>
    /// The new card's place follows PlayingCard.CompareByValueInverted rather than arrival order. A
    /// card already present returns true without changes, and forced skips the rule check.
    /// </summary>
    public bool addCardAndSort(PlayingCard newCard, bool forced = false)
    {
        if (!forced && !canAdd(newCard)) return false;

        if (!cards.Contains(newCard))
        {
            cards.Add(newCard);
            cards.Sort(PlayingCard.CompareByValueInverted);
            updateStackOffsets();
            updateCards();
        }
        return true;
    }

    /// <summary>
    /// Appends on top; updateCards(1, ...) lays out every card except this new one, leaving its
    /// placement to the caller. ignoreUpdate lets a batch of adds skip layout entirely, and an
    /// existing card returns true unchanged.
    /// </summary>
    public virtual bool addCard(PlayingCard newCard, bool forced = false, bool ignoreUpdate = false, bool fadeOutShadows = false)
    {
        if (!forced && !canAdd(newCard)) return false;

        if (!cards.Contains(newCard))
        {
            cards.Add(newCard);
            if (!ignoreUpdate)
            {
                updateStackOffsets();
                updateCards(1, true, null, fadeOutShadows);
            }
        }
        return true;
    }

    /// <summary>
    /// Appends all of the other stack's cards in their order without rule checks, and leaves the
    /// source stack untouched. Duplicates are detected only by the source's bottom card. Layout
    /// reruns only when the spacing changed or forceUpdate is set.
    /// </summary>
    public virtual bool addStack(CardStack stack, bool forceUpdate = false)
    {
        if (stack.numCards() <= 0) return false;
        if (!cards.Contains(stack.cards[0]))
        {
            for (int i = 0; i < stack.numCards(); i++)
                cards.Add(stack.cards[i]);
            if (updateStackOffsets() || forceUpdate)
                updateCards();
        }
        return true;
    }

    /// <summary>
    /// Returns false when the card is not in the stack; otherwise the gap at the card's former
    /// index is dropped as well.
    /// </summary>
    public virtual bool removeCard(PlayingCard card, bool ignoreUpdate = false)
    {
        int index = cards.IndexOf(card);
        if (index >= 0)
        {
            cards.RemoveAt(index);
            if (!ignoreUpdate)
            {
                updateStackOffsets();
                updateCards();
            }
            removeGap(index);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears cards and gaps and hides the shadow directly, without calling updateCards.
    /// </summary>
    public virtual void removeAll()
    {
        cards.Clear();
        clearGaps();
        updateStackOffsets();
        if (stackShadow)
            stackShadow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each index is looked up in the list as it shrinks; layout reruns once, and only if at least
    /// one card was found.
    /// </summary>
    public virtual bool removeStack(CardStack stack)
    {
        int removed = 0;
        for (int i = 0; i < stack.cards.Count; i++)
        {
            int index = cards.IndexOf(stack.cards[i]);
            if (index >= 0)
            {
                cards.RemoveAt(index);
                removed++;
                removeGap(index);
            }
        }
        if (removed > 0)
        {
            updateStackOffsets();
            updateCards();
            return true;
        }
        return false;
    }

    public PlayingCard findCard(Card.Suit suit, Card.Value val)
    {
        foreach (PlayingCard card in cards)
        {
            if (card.model.val == val && card.model.suit == suit)
                return card;
        }
        return null;
    }
    /// <summary>
    /// ignoreEnd skips that many cards at the top, and skipCard skips one specific card. The shadow
    /// takes the bottom card's scale, and its height grows by the top card's downward local y
    /// divided by that scale, e.g. a top card at y -300 with scale 0.5 adds 600.
    /// </summary>
    public void updateCards(int ignoreEnd = 0, bool animated = true, PlayingCard skipCard = null, bool fadeOutShadows = false)
    {
        Vector3 pos;
        Vector3 rot;

        for (int i = 0; i < cards.Count - ignoreEnd; i++)
        {
            if (cards[i] == skipCard) continue;
            nthPosition(i, out pos, out rot);
            cards[i].updateStackPosition(this, pos, rot, animated);
            cards[i].updateShadow(fadeOutShadows);
        }
        if (null == stackShadow) return;
        if (cards.Count > 0)
        {
            stackShadow.gameObject.Activate();

            PlayingCard bot = cards[0];
            stackShadow.localScale = bot.mTransform.localScale;
            Vector2 baseSize = stackShadowBaseSize;
            PlayingCard top = cards[cards.Count - 1];
            float off = (float)top.mTransform.localPosition.y * -1f / stackShadow.localScale.y;
            float height = baseSize.y + off;
            stackShadow.sizeDelta = new Vector2(baseSize.x, height);
        }
        else
        {
            stackShadow.gameObject.Deactivate();
        }
    }

    /// <summary>
    /// Expects stackShadow to be set and ties its anchor to the stack's local position.
    /// </summary>
    public void updateShadow()
    {
        Vector3 pos = mTransform.localPosition;
        Vector2 anchor = stackShadow.anchoredPosition;
        anchor.x = stackShadowFixedOffset.x + pos.x * stackShadowRelativeOffset.x;
        anchor.y = stackShadowFixedOffset.y + pos.y * stackShadowRelativeOffset.y;
        stackShadow.anchoredPosition = anchor;
    }


    /// <summary>
    /// Finishes a landed drop only when no card below is still in flight, so drops settle
    /// bottom-up. Cards parented under cardTransform are then reordered as siblings in list order
    /// so higher cards draw on top; gapped stacks skip this reorder.
    /// </summary>
    public void updateCardLayering()
    {
        foreach(PlayingCard card in cards)
        {
            if (card.state == PlayingCard.CardState.DroppingToStack && card.dropDone && canTransition(card))
                card.finishDrop();

            if (showShadowOnTopmost)
                card.updateShadow(false);
            
        }

        if (hasGaps)
            return;

        foreach (PlayingCard card in cards)
        {
            if (card.mTransform.parent == cardTransform)
                card.mTransform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Cards from index to the top are force-added to the target without layout, then cut from this
    /// stack. A negative index returns false; an index past the end returns true and moves nothing.
    /// Only the target's spacing is refitted here, not its card positions.
    /// </summary>
    public bool split(int index, CardStack stack, bool removeCards = true, bool ignoreUpdate = false)
    {
        if (index < 0)
            return false;
        if (null != stack)
        {
            for (int i = index; i < cards.Count; i++)
                stack.addCard(cards[i], true, true);
            if (!ignoreUpdate)
                stack.updateStackOffsets();
        }
        if (removeCards)
        {
            int cnt = this.cards.Count;
            cards.RemoveRange(index, cards.Count - index);
            if (null != gaps)
            {
                for (int i = index; i < cnt; i++)
                    removeGap(i);
            }
            if (!ignoreUpdate && updateStackOffsets())
                updateCards();
        }
        return true;
    }

    /// <summary>
    /// Split this stack onto given stack, staring by given card at this stack.
    /// </summary>
    /// <param name="onCard">Card to split on this stack</param>
    /// <param name="stack">Target for the card</param>
    /// <param name="removeCards">Whether to remove the cards after spliting(i.e. true) or to only copy them to target stack</param>
    /// <returns>true whether there were at least one such card, else false</returns>
    public bool split(PlayingCard onCard, CardStack stack, bool removeCards = true)
    {
        // An absent card gives index -1, so the call returns false.
        int index = cards.IndexOf(onCard);
        return split(index, stack, removeCards);
    }

    /// <summary>
    /// With rem the top card is also popped, its gap dropped, and layout refreshed only if the
    /// spacing changed.
    /// </summary>
    public virtual PlayingCard topCard(bool rem = false, bool ignoreUpdate = false)
    {
        int index = cards.Count - 1;
        if (index < 0)
            return null;
        PlayingCard card = cards[index];
        if (rem)
        {
            cards.RemoveAt(index);
            removeGap(index);
            if (!ignoreUpdate && updateStackOffsets())
                updateCards();
        }
        return card;
    }

    /// <summary>
    /// Offset 0 is the top card, 1 the card below it; reaching below the bottom returns null.
    /// </summary>
    public PlayingCard peekCard(int offset)
    {
        int index = cards.Count - (offset + 1);
        if (index < 0)
            return null;
        return cards[index];
    }

    public bool isBot(PlayingCard card)
    {
        return (cards.Count > 0 && card == cards[0]);
    }

    public bool isTop(PlayingCard card)
    {
        return (cards.Count > 0 && card == cards[cards.Count - 1]);
    }

    public int getIndex(PlayingCard card)
    {
        return cards.IndexOf(card);
    }

    public bool flipTop()
    {
        PlayingCard top = topCard(false);
        if (top != null && !top.faceUp)
        {
            top.showFace(true, style == StackStyle.Vertical);
            return true;
        }
        return false;
    }

    public bool undoFlipTop()
    {
        PlayingCard top = topCard(false);
        if (top != null && top.faceUp)
        {
            top.hideFace(true, style == StackStyle.Vertical);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks whether the card directly below the given one is face-down. For a card not in the
    /// stack it checks the current top; the bottom card has nothing below and returns false.
    /// </summary>
    public bool willFlipAfter(PlayingCard card)
    {
        PlayingCard after = null;
        int index = cards.IndexOf(card);
        if (index < 0)
            after = topCard(false);
        else if (index > 0)
            after = cards[index - 1];
        return after != null && !after.faceUp;
    }

    /// <summary>
    /// A card at index 0 or not in the stack may always settle; otherwise any lower card still
    /// dropping and not yet parented to cardTransform holds it back.
    /// </summary>
    public bool canTransition(PlayingCard card)
    {
        int cardIndex = cards.IndexOf(card);
        if (cardIndex <= 0)
            return true;

        for (int i = cardIndex - 1; i >= 0; i--)
        {
            if (cards[i].state == PlayingCard.CardState.DroppingToStack && cards[i].mTransform.parent != cardTransform)
                return false;
        }
        return true;
    }

    /// <summary>
    /// A card not in the stack reports its current world pose and returns false.
    /// </summary>
    public bool cardPosition(PlayingCard card, out Vector3 pos, out Vector3 rot)
    {
        int index = cards.IndexOf(card);
        if (index >= 0)
            return nthPosition(index, out pos, out rot);
        pos = card.mTransform.position;
        rot = card.mTransform.eulerAngles;
        return false;
    }

    /// <summary>
    /// On an empty stack this asks for index -1, which yields the base position.
    /// </summary>
    public bool topPosition(out Vector3 pos, out Vector3 rot)
    {
        return nthPosition(cards.Count - 1, out pos, out rot);
    }

    /// <summary>
    /// Uses a full card width per step when all cards fit side by side, otherwise shares the
    /// container width. With a 600 container and 100-wide cards, 5 cards give 100 and 8 cards give
    /// 75, plus cardSpace. The return value tells callers whether relayout is needed.
    /// </summary>
    private bool updateStackOffsetsFan()
    {
        int count = cards.Count;
        if (count <= 0)
            return false;
        float prev = cardOffsetUpHCur;
        Vector2 contSize = getSize();
        Vector2 cardSize = getCardSize();
        if (cardSize.x * count < contSize.x)
            cardOffsetUpHCur = cardSize.x;
        else
            cardOffsetUpHCur = contSize.x / count;

        cardOffsetUpHCur += cardSpace;
        return !Mathf.Approximately(cardOffsetUpHCur, prev);
    }

    /// <summary>
    /// Same fit test for a chosen card count, but keeps the configured face-up spacing when they
    /// fit.
    /// </summary>
    public bool forceStackOffsets(int fitCards)
    {
        float prev = cardOffsetUpHCur;
        Vector2 contSize = getSize();
        if (getCardSize().x * fitCards < contSize.x)
            cardOffsetUpHCur = cardOffsetUpH;
        else
            cardOffsetUpHCur = contSize.x / fitCards;

        cardOffsetUpHCur += cardSpace;
        return !Mathf.Approximately(cardOffsetUpHCur, prev);
    }

    /// <summary>
    /// Flat and Horizontal stacks never refit and return false. A Vertical stack compresses face-up
    /// spacing only when face-up cards exceed freeStackCards; callers skip updateCards when this
    /// returns false.
    /// </summary>
    protected bool updateStackOffsets()
    {
        if (style == StackStyle.Fan)
            return updateStackOffsetsFan();
        if (style != StackStyle.Vertical)
            return false;
        int freeCards = freeStackCards;
        float cache = cardOffsetUpVCur;
        int up = numCardsUp();
        if (up > 0 && up > freeCards)
        {
            // counts overall size of all cards displayed with limited offsets
            // with this count available space for the rest of cards(with default offset)
            int countDown = cards.Count - up;
            // With stackSizeMax 500, 3 face-down cards at 5 use 15; 20 face-up cards then get (500
            // - 15) / 20 = 24.25, capped at cardOffsetUpV.
            float sumDown = cardOffsetDownV * countDown;
            float toSpare = (stackSizeMax - sumDown) / up;
            cardOffsetUpVCur = Mathf.Min(cardOffsetUpV, toSpare);
        }
        else
        {
            cardOffsetUpVCur = cardOffsetUpV;
        }
        return Mathf.Abs(cardOffsetUpVCur - cache) > Mathf.Epsilon;
    }

    /// <summary>
    /// Copies spacing together with style, angle, free-card and visible-card settings, so the
    /// target lays out like the source.
    /// </summary>
    public void copyStackOffsets(CardStack other)
    {
        this.cardOffsetUpVCur = other.cardOffsetUpVCur;
        this.cardOffsetUpH = other.cardOffsetUpH;
        this.cardOffsetUpV = other.cardOffsetUpV;
        this.cardOffsetUpHCur = other.cardOffsetUpHCur;
        this.cardOffsetUpVCur = other.cardOffsetUpVCur;
        this.stackSizeMax = other.stackSizeMax;
        this.cardOffsetDownH = other.cardOffsetDownH;
        this.cardOffsetDownV = other.cardOffsetDownV;
        this.freeStackCards = other.freeStackCards;
        this.style = other.style;
        this.stackAngle = other.stackAngle;
        this.maxVisibleCards = other.maxVisibleCards;
    }

    /// <summary>
    /// Computes the world position and Euler rotation for a slot; slots below zero return the base
    /// point. Spacing accumulates from the bottom, so moving one card changes the positions of all
    /// cards above it.
    /// </summary>
    public virtual bool nthPosition(int posIndex, out Vector3 pos, out Vector3 rot)
    {
        bool faceUp = false;
        bool first = true;

        // value that describes how many cards to ignore, use only last ones out of total stack count
        int ignoreCount = 0;

        // With 10 cards and maxVisibleCards 3, ignoreCount is 7: cards 0 to 7 share the base
        // point, and cards 8 and 9 are one and two steps out.
        if (maxVisibleCards > 0 && maxVisibleCards < cards.Count)
            ignoreCount = cards.Count - maxVisibleCards;
        
        // first card at base offset
        pos = cardTransform.TransformPoint(baseOffset);

        // support to reverse indices..
        if (reverseIndices)
        {
            // Mirrors the slot, so index 0 takes the top card's position.
            posIndex = cards.Count - 1 - posIndex;
        }

        // negative index, base position
        if (posIndex < 0)
        {
            rot = Vector3.zero;
            return true;
        }

        // placeholder gaps..
        int gapAdd = 0;
        // Counts gaps at or before the slot; each one shifts the card by a further gap step.
        if (null != gaps)
        {
            int cnt = gaps.Count;
            for (int i = 0; i < cnt; i++)
            {
                if (gaps[i] <= posIndex)
                    gapAdd++;
            }
        }
        float offset = 0f;
        switch (style)
        {
            case StackStyle.Flat:
                rot = cardTransform.eulerAngles;
                return true;
            case StackStyle.Horizontal:
                rot = Vector3.zero;
                // Each step uses the previous card's face state: down, down, up, up places index 3
                // at two face-down steps plus one face-up step.
                for (int i = 0; i <= posIndex; i++)
                {
                    // we ignore the first cards
                    if (i < ignoreCount)
                        continue;

                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        offset += faceUp ? cardOffsetUpHCur : cardOffsetDownH;
                    }
                    faceUp = cards[i].faceUp;
                }
                if (cards[posIndex].faceUp)
                {
                    rot = new Vector3(0, -stackAngle, 0);
                }
                else
                {
                    rot = Vector3.zero;
                }
                // count place for gaps to add.. at least hop next to previous card
                if (gapAdd > 0)
                    pos += Vector3.right * cardOffsetUpHCur * (gapSize * gapAdd);
                // stackReverse grows the row leftwards; the gap shift is always along world right.
                if (stackReverse)
                {
                    pos -= Vector3.right * offset;
                }
                else
                {
                    pos += Vector3.right * offset;
                }
                return true;
            case StackStyle.Vertical:
                for (int i = 0; i <= posIndex; i++)
                {
                    // we ignore the first cards
                    if (i < ignoreCount)
                        continue;

                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        offset += faceUp ? cardOffsetUpVCur : cardOffsetDownV;
                    }
                    faceUp = cards[i].faceUp;
                }
                // Vector3.down is negative y, so a normal vertical stack grows downward and
                // stackReverse grows it upward.
                if (stackReverse)
                {
                    pos -= Vector3.down * offset;
                }
                else
                {
                    pos += Vector3.down * offset;
                }
                if (cards[posIndex].faceUp)
                {
                    rot = new Vector3(-stackAngle, 0, 0);
                }
                else
                {
                    rot = Vector3.zero;
                }
                return true;
            // Tilt is centred on the middle slot: 4 slots give indices -1.5 to 1.5, and 5 slots
            // give -2 to 2. With stackAngle 5, index 2 tilts 10 degrees and drops (1 - cos 10°) *
            // 20 ≈ 0.30. The slot count includes gaps.
            case StackStyle.Fan:
                rot = Vector3.zero;
                int cnt = cards.Count + gapAdd;
                if (!Mathf.Approximately(stackAngle, 0f) && cnt > 0)
                {
                    float index;
                    if (0 == (cnt & 1))
                    {
                        float half = (float)cnt / 2f - 0.5f;
                        index = posIndex - half;
                    }
                    else
                    {
                        float half = Mathf.Floor((float)cnt / 2f);
                        index = posIndex - half;
                    }
                    float angle = stackAngle * index;
                    rot = new Vector3(0f, 0f, angle);
                    float radOff = (1f - Mathf.Cos(angle * Mathf.Deg2Rad)) * stackRadius;
                    pos -= cardTransform.up * radOff;
                }
                // Slots spread evenly over span = step * count minus one card width, centred on
                // the stack; a step of 75 with 8 cards 100 wide spans 500, from -250 to +250.
                float span = cardOffsetUpHCur * cnt;
                Vector2 csize = cnt > 0 ? getCardSize() : Vector2.zero;
                span -= csize.x;
                float norm = cnt > 1 ? (float)posIndex / (float)(cnt - 1) : 0f;
                pos += cardTransform.right * ((norm - 0.5f) * span);
                if (gapAdd > 0)
                    pos += Vector3.right * cardOffsetUpHCur * (gapSize * gapAdd);
                break;
            default:
                rot = cardTransform.eulerAngles;
                break;
        }
        return true;
    }

    /// <summary>
    /// Reorders cards in place to match the deck: for each deck slot it finds the matching model at
    /// or after that slot and swaps it in. Null deck entries leave that slot as it is, and cards
    /// missing from the deck end up after the matched ones.
    /// </summary>
    public void sortToDeck(CardDeck deck)
    {
        int num = deck.numCards();
        for (int i = 0; i < num; i++)
        {
            Card card = deck.cardAt(i);
            if (card == null)
                continue;
            for (int j = i; j < cards.Count; j++)
            {
                if (card.Equals(cards[j].model))
                {
                    cards.Swap(i, j);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Bounding box of the bottom and top cards' world corners only; an empty stack falls back to
    /// cardTransform's own rect.
    /// </summary>
    public Rect worldRect()
    {
        if (cards.Count > 0)
        {
            PlayingCard card = cards[0];
            Vector3[] corners = new Vector3[4];
            ((RectTransform)card.mTransform).GetWorldCorners(corners);
            float x = float.MaxValue;
            float y = float.MaxValue;
            float xx = float.MinValue;
            float yy = float.MinValue;
            foreach (var p in corners)
            {
                x = Mathf.Min(x, p.x);
                xx = Mathf.Max(xx, p.x);
                y = Mathf.Min(y, p.y);
                yy = Mathf.Max(yy, p.y);
            }
            if (cards.Count > 1)
            {
                card = cards[cards.Count - 1];
                corners = new Vector3[4];
                ((RectTransform)card.mTransform).GetWorldCorners(corners);
                foreach (var p in corners)
                {
                    x = Mathf.Min(x, p.x);
                    xx = Mathf.Max(xx, p.x);
                    y = Mathf.Min(y, p.y);
                    yy = Mathf.Max(yy, p.y);
                }
            }
            return new Rect(x, y, xx - x, yy - y);
        }
        return cardTransform.worldRect();
    }

    /// <summary>
    /// Set by the request methods and cleared in LateUpdate, so many requests in one frame cost a
    /// single pass.
    /// </summary>
    private bool needsReorder = false;

    private bool needsReposition = false;

    public void requestPositionUpdate()
    {
        needsReposition = true;
    }

    public void requestReorder(int source = 0)
    {
        needsReorder = true;
    }

    /// <summary>
    /// Layering runs before repositioning, and each flag is cleared before its work runs.
    /// </summary>
    private void LateUpdate()
    {
        if (needsReorder)
        {
            needsReorder = false;
            updateCardLayering();
        }
        if (needsReposition)
        {
            needsReposition = false;
            updateStackOffsets();
            updateCards();
        }
    }

    /// <summary>
    /// Fan and Flat stacks fall back to the default shadow sprite.
    /// </summary>
    public Sprite getShadowSprite()
    {
        switch(style)
        {
            case StackStyle.Horizontal:
                return VisibleCards.instance.leftCardShadow;
            case StackStyle.Vertical:
                return VisibleCards.instance.topCardShadow;
        }
        return VisibleCards.instance.defaultCardShadow;
    }

    /// <summary>
    /// showShadowOnTopmost overrides the face-based result: with 10 cards and topmostCount 2, only
    /// indices 8 and 9 show a shadow. A card not in the stack gives 11 here, which exceeds 2, so it
    /// shows none.
    /// </summary>
    public bool shouldShowShadow(PlayingCard card)
    {
        bool show = (card.faceUp && showShadowFaceUp) || (!card.faceUp && showShadowFaceDown);

        if (showShadowOnTopmost)
        {
            int cardIndex = cards.IndexOf(card);
            if (cards.Count - cardIndex <= topmostCount)
                show = true;
            else
                show = false;
        }
        return show;
    }
}
