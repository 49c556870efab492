/*
 * Shows one streak bonus popup. show fills the label with text in the primary text colour and sets
 * two sprites. The fade methods run coroutines on the label alone and leave both images untouched.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class GolfStreakBonusView. Displays streak bonus effects.
/// </summary>
public class GolfStreakBonusView : MonoBehaviour
{
    public Text label;
    public Image streakImg;
    public Image bonusImg;
    
    public void show(string txt, Sprite bonus, Sprite streak)
    {
        label.text = txt;
        label.color = ColorController.textPrimary();
        streakImg.sprite = streak;
        bonusImg.sprite = bonus;
    }
    
    public void fadeInLabel(float time, float delay)
    {
        StartCoroutine(Anims.fadeIn(label, time, delay, Anims.Modes.EaseInOut, null));
    }
    
    public void fadeOutLabel(float time, float delay)
    {
        StartCoroutine(Anims.fadeOut(label, time, delay, Anims.Modes.EaseInOut, null));
    }
    
    /// <summary>
    /// Returns the label's world position rather than the root's, so follow-on effects start where
    /// the text is.
    /// </summary>
    public Vector3 getLabelPosition()
    {
        return label.transform.position;
    }
}
