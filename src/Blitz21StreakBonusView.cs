/*
 * Shows a streak bonus label with the given text, the primary text colour and a streak sprite. It
 * fades the label in or out by starting Anims coroutines on this component and reports the label's
 * world position.
 */
using UnityEngine;
using UnityEngine.UI;

public class Blitz21StreakBonusView : MonoBehaviour
{
    public Text  label;
    public Image streakImg;

    public void show(string txt, Sprite streak)
    {
        label.text                 = txt;
        label.color                = ColorController.textPrimary();
        streakImg.sprite           = streak;
    }

    public void fadeInLabel(float time, float delay)
    {
        StartCoroutine(Anims.fadeIn(label, time, delay, Anims.Modes.EaseInOut));
    }

    public void fadeOutLabel(float time, float delay)
    {
        StartCoroutine(Anims.fadeOut(label, time, delay, Anims.Modes.EaseInOut));
    }

    public Vector3 getLabelPosition()
    {
        return label.transform.position;
    }
}
