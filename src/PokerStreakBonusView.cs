/*
 * Holds a streak label and image. show sets the text, the primary text colour and the sprite, the
 * fade helpers run label fades on this component, and customize tints and uniformly scales the
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

public class PokerStreakBonusView : MonoBehaviour
{
    public Text label;
    public Image streakImg;

    public void show(string txt, Sprite streak) {
        label.text = txt;
        label.color = ColorController.textPrimary();
        streakImg.sprite = streak;
    }

    public void fadeInLabel(float time, float delay) {
        StartCoroutine(Anims.fadeIn(label, time, delay));
    }

    public void fadeOutLabel(float time, float delay) {
        StartCoroutine(Anims.fadeOut(label, time, delay));
    }

    /// <summary>
    /// Returns the label's world-space position, not its local one.
    /// </summary>
    public Vector3 getLabelPosition() {
        return label.transform.position;
    }

    public void customize(Color newColor, float newScale) {
        streakImg.color = newColor;
        streakImg.transform.localScale = Vector3.one * newScale;
    }
}
