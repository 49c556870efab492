/*
 * A streak node whose optional bonus image pops in with a spring scale, or shrinks and then
 * deactivates. Both methods do nothing when no bonus image is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class PokerStreakNode : MonoBehaviour
{
    public Text label;
    
    public Image tickImg;
    public Image bonusImg;

    public float scaleTime = 1f;
    public Anims.Modes scaleMode = Anims.Modes.Spring;
    
    public float scaleOutTime = 0.5f;
    public Anims.Modes scaleOutMode = Anims.Modes.EaseIn;

    /// <summary>
    /// A missing bonus image is ignored. Without animation the image appears at full size.
    /// </summary>
    public void showBonus(bool animated) {
        if (bonusImg == null) {
            return;
        }
        
        bonusImg.gameObject.Activate();
        if (animated) {
            bonusImg.gameObject.Activate();
            // Scales from 0 to 1 over scaleTime using scaleMode, which is Spring by default.
            StartCoroutine(Anims.scale(bonusImg.transform, 0, 1, scaleTime, 0, scaleMode));
        }
        else {
            bonusImg.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// An animated hide activates the image first so the shrink is visible, and deactivates it in
    /// the completion callback. Without animation it deactivates at once.
    /// </summary>
    public void hideBonus(bool animated) {
        if (bonusImg == null) {
            return;
        }
        
        if (animated) {
            bonusImg.gameObject.Activate();
            StartCoroutine(Anims.scale(bonusImg.transform, 1, 0, scaleOutTime, 0, scaleOutMode, () => {
                bonusImg.gameObject.Deactivate();
            }));
        }
        else {
            bonusImg.gameObject.Deactivate();
        }
    }
}
