/*
 * On start, reads the saved best poker hand for today and for all time from PlayerPrefs and
 * rebuilds each one as a list of cards. It then writes both into two UI texts as a summary line
 * followed by a card listing. Each stored hand is a type, a score, a card count and per-card suit
 * and value keys indexed from zero. The today block also shows the saved day and year.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PokerHandDebugger : MonoBehaviour {
    public Text debugTextToday;
    public Text debugTextAlltime;

    private int bestHandScoreToday;
    private int bestHandSizeToday;
    private int bestHandScoreAlltime;
    private int bestHandSizeAlltime;
    private PokerGameSession.HandType bestHandTypeToday;
    private PokerGameSession.HandType bestHandTypeAlltime;
    private List<Card> bestHandToday = new List<Card>(5);
    private List<Card> bestHandAlltime = new List<Card>(5);

    private void prepareView() {
        System.DateTime today = System.DateTime.Now;

        // Both default to -1, so a header reading Today[-1/-1] means no day was ever saved.
        int savedHandDay  = PlayerPrefs.GetInt ("Poker_TopHandScoreTodayDay", -1);
        int savedHandYear = PlayerPrefs.GetInt ("Poker_TopHandScoreTodayYear", -1);

        // today
        bestHandScoreToday = PlayerPrefs.GetInt ("Poker_TopHandScoreToday", bestHandScoreToday);
        bestHandTypeToday = (PokerGameSession.HandType)PlayerPrefs.GetInt ("Poker_TopHandTypeToday", (int)bestHandTypeToday);
        // The fallbacks are the fields' current values, which on the first call are zero and the
        // enum's zero value. With nothing saved, the size is 0 and the loop below adds no cards.
        bestHandSizeToday = PlayerPrefs.GetInt ("Poker_TopHandSizeToday", bestHandSizeToday);
        bestHandToday.Clear ();
        for (int i = 0; i < bestHandSizeToday; i++) {
            // A missing suit or value key falls back to Clubs or Two, so a saved size larger than
            // the stored cards yields extra Two of Clubs entries.
            int cardSuit  = PlayerPrefs.GetInt ("Poker_TopHandToday_S" + i.ToString(), (int)Card.Suit.Clubs);
            int cardValue = PlayerPrefs.GetInt ("Poker_TopHandToday_V" + i.ToString(), (int)Card.Value.Two);
            bestHandToday.Add (new Card ((Card.Value)cardValue, (Card.Suit)cardSuit));
        }

        // alltime
        bestHandScoreAlltime = PlayerPrefs.GetInt ("Poker_TopHandScoreAlltime", bestHandScoreAlltime);
        bestHandTypeAlltime = (PokerGameSession.HandType)PlayerPrefs.GetInt ("Poker_TopHandTypeAlltime", (int)bestHandTypeAlltime);
        bestHandSizeAlltime = PlayerPrefs.GetInt ("Poker_TopHandSizeAlltime", bestHandSizeAlltime);
        bestHandAlltime.Clear ();
        for (int i = 0; i < bestHandSizeAlltime; i++) {
            int cardSuit  = PlayerPrefs.GetInt ("Poker_TopHandAlltime_S" + i.ToString(), (int)Card.Suit.Clubs);
            int cardValue = PlayerPrefs.GetInt ("Poker_TopHandAlltime_V" + i.ToString(), (int)Card.Value.Two);
            bestHandAlltime.Add (new Card ((Card.Value)cardValue, (Card.Suit)cardSuit));
        }

        // --- build texts ---
        // today
        System.Text.StringBuilder builder = new System.Text.StringBuilder ();
        builder.AppendFormat ("Today[{0}/{1}] T[{2}] S[{3}] Z[{4}]:\n", savedHandDay, savedHandYear, bestHandTypeToday, bestHandScoreToday, bestHandSizeToday);
        for (int i = 0; i < bestHandToday.Count; i++) {
            builder.AppendFormat (" C{0}[{1}{2}] ", i + 1, bestHandToday[i].ToString(), bestHandToday[i].SuitString ());
        }
        debugTextToday.text = builder.ToString ();
        
        // alltime
        builder.Remove (0, builder.Length);
        // The builder was emptied just above, so this text holds only the all-time hand.
        builder.AppendFormat ("Alltime T[{0}] S[{1}] Z[{2}]:\n", bestHandTypeAlltime, bestHandScoreAlltime, bestHandSizeAlltime);
        for (int i = 0; i < bestHandAlltime.Count; i++) {
            builder.AppendFormat (" C{0}[{1}{2}] ", i + 1, bestHandAlltime[i].ToString(), bestHandAlltime[i].SuitString ());
        }
        debugTextAlltime.text = builder.ToString ();
    }

    // Use this for initialization
    void Start () {
        prepareView ();
    }
}
