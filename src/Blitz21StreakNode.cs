/*
 * Shows or hides a streak node's bonus image with a scale animation, and does nothing when
 * bonusImg is not assigned. An animated show scales the image from 0 to 1, and a non-animated show
 * sets full scale directly. An animated hide keeps the image active while it shrinks and
 * deactivates it in the completion callback; a non-animated hide deactivates it at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class Blitz21StreakNode : MonoBehaviour
{
    public Text  label;
    public Image tickImg;
    public Image bonusImg;
    
    public float scaleTime = 1f;
    public Anims.Modes scaleMode = Anims.Modes.Spring;

    public float scaleOutTime = 0.5f;
    public Anims.Modes scaleOutMode = Anims.Modes.EaseIn;

    public void showBonus(bool animated)
    {
        if(bonusImg == null)
        {
            return;
        }

        bonusImg.gameObject.Activate();

        if(animated)
        {
            bonusImg.gameObject.Activate();
            StartCoroutine(Anims.scale(bonusImg.transform, 0f, 1f, scaleTime, mode:scaleMode));
        }
        else
        {
            bonusImg.transform.localScale = Vector3.one;
        }
    }

    public void hideBonus(bool animated)
    {
        if(bonusImg == null)
        {
            return;
        }

        if(animated)
        {
            bonusImg.gameObject.Activate();
            StartCoroutine(Anims.scale(bonusImg.transform, 1f, 0f, scaleOutTime, 0f, scaleOutMode, () => bonusImg.gameObject.Deactivate()));
        }
        else
        {
            bonusImg.gameObject.Deactivate();
        }
    }
}
