/*
 * Central store of card prefabs, card-back sprites and effect prefabs, reached through the static
 * instance. Awake registers the instance, prewarms the effect pool when secondary highlights are
 * in use and loads the saved card-back choice. The spawn, get and release methods then hand out
 * pooled effect objects, while getCard instantiates a fresh card object from a suit-and-value
 * lookup and wires it to the caller's game delegate.
 */
using UnityEngine;

public class VisibleCards : MonoBehaviour
{
	/// <summary>
	/// -1 means no custom back; Awake overwrites it with the value saved under CustomCardBack,
	/// keeping -1 when nothing is saved.
	/// </summary>
	public static int customCardBack = -1;

	public static VisibleCards instance;
	public GameObject cardHighlight;
	public GameObject cardHighlightSecondary;
	public GameObject cardHighlightMuggins;
	public GameObject cardScoredPrefab;
	public GameObject cardMugginsPrefab;
	public GameObject cardBurnPrefab;
	public GameObject[] cardsClub;
	public GameObject[] cardsDiamond;
	public GameObject[] cardsHeart;
	public GameObject[] cardsSpade;
	public Sprite[] cardBackSprites;
	public GameObject blankClub;
	public GameObject blankDiamond;
	public GameObject blankHeart;
	public GameObject blankSpade;
	public Sprite defaultCardShadow;
	public Sprite leftCardShadow;
	public Sprite topCardShadow;

	public const float DefaultAspect = 0.72015655f;

	public bool useBlanks;
	public bool useSecondaryHighlight;

	private PrefabPool prefabPool;

	// Use this for initialization
	void Awake()
	{
		// Each Awake replaces the static instance, so the most recently woken component is the one
		// used.
		instance = this;
		prefabPool = new PrefabPool(transform);

		if (useSecondaryHighlight)
		{
			prefabPool.warmup(cardHighlightMuggins, 5);
			prefabPool.warmup(cardHighlightSecondary, 5);

			prefabPool.warmup(cardScoredPrefab, 5);
			prefabPool.warmup(cardMugginsPrefab, 5);
			prefabPool.warmup(cardBurnPrefab, 4);
		}

		customCardBack = PlayerPrefs.GetInt("CustomCardBack", customCardBack);
	}

	public void spawnCardScored(Vector3 atPos)
	{
		prefabPool.getInstance(cardScoredPrefab).transform.position = atPos;
	}

	public void spawnCardMuggins(Vector3 atPos)
	{
		prefabPool.getInstance(cardMugginsPrefab).transform.position = atPos;
	}

	public void spawnCardBurned(Vector3 atPos)
	{
		prefabPool.getInstance(cardBurnPrefab).transform.position = atPos;
	}

	public GameObject getHighlightSecondary()
	{
		return prefabPool.getInstance(cardHighlightSecondary);
	}

	public GameObject getHighlightMuggins()
	{
		return prefabPool.getInstance(cardHighlightMuggins);
	}

	public void releaseHighlightSecondary(GameObject obj)
	{
		// Fades the highlight out over 0.1333 seconds, then deactivates it rather than destroying
		// it.
		StartCoroutine(Anims.fadeOut(obj, 0.1333f, 0, Anims.Modes.EaseInOut, () => { obj.Deactivate(); }));
	}

	public GameObject getCard(ICardGameDelegate del, Card card)
	{
		GameObject prefab = null;
		// Value v maps to array slot v-1, so value 1 takes element 0; when useBlanks is set this
		// index is unused and only the suit picks the prefab.
		int ndx = (int)card.val - 1;

		if (useBlanks)
		{
			switch (card.suit)
			{
				case Card.Suit.Clubs:
					prefab = blankClub;
					break;
				case Card.Suit.Diamonds:
					prefab = blankDiamond;
					break;
				case Card.Suit.Hearts:
					prefab = blankHeart;
					break;
				case Card.Suit.Spades:
					prefab = blankSpade;
					break;
				default:
					break;
			}
		}
		else
		{
			switch (card.suit)
			{
				case Card.Suit.Clubs:
					// An index past the end leaves prefab null, and the method then returns null.
					if (ndx < cardsClub.Length)
					{
						prefab = cardsClub[ndx];
					}

					break;
				case Card.Suit.Diamonds:
					if (ndx < cardsDiamond.Length)
					{
						prefab = cardsDiamond[ndx];
					}

					break;
				case Card.Suit.Hearts:
					if (ndx < cardsHeart.Length)
					{
						prefab = cardsHeart[ndx];
					}

					break;
				case Card.Suit.Spades:
					if (ndx < cardsSpade.Length)
					{
						prefab = cardsSpade[ndx];
					}

					break;
				default:
					break;
			}
		}

		if (prefab != null)
		{
			GameObject rv = Instantiate(prefab) as GameObject;
			PlayingCard pcard = rv.GetComponent<PlayingCard>();
			if (pcard != null)
			{
				// A fresh Card is built so the spawned object never shares the caller's model.
				pcard.setModel(new Card(card.val, card.suit)); // different card objects
				// The saved back applies only when it indexes a non-null sprite; otherwise the
				// prefab keeps its own back.
				if (customCardBack >= 0 && customCardBack < cardBackSprites.Length && cardBackSprites[customCardBack]  != null)
				{
					pcard.setBack(cardBackSprites[customCardBack]);
				}
				pcard.gameDelegate = del;
			}
			return rv;
		}

		return null;
	}
}
