/*
 * Keeps a streak count and shows it in a label: a dash after reset or for any count of zero or
 * less, and otherwise the comma-separated count.
 */
using UnityEngine;
using UnityEngine.UI;

public class Blitz21StreakView : MonoBehaviour
{
    public Text streakLabel;

    private int streak;

    public void reset()
    {
        streak = 0;
        streakLabel.text = "-";
    }

    public void setStreak(int newStreak)
    {
        streak = newStreak;

        if(streak <= 0)
        {
            streakLabel.text = "-";
        }
        else
        {
            streakLabel.text = Formatter.commaSep(streak);
        }
    }
}
