/*
 * Shows the current streak count, with a dash for zero or negative values and comma-separated
 * digits otherwise. reset returns it to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class PokerStreakView : MonoBehaviour
{
    public Text streakLabel;

    private int streak;

    public void reset() {
        streak = 0;
        streakLabel.text = "-";
    }

    public void setStreak(int newStreak) {
        this.streak = newStreak;

        if (streak <= 0) {
            streakLabel.text = "-";
        }
        else {
            streakLabel.text = Formatter.commaSep(streak);
        }
    }
}
