/*
 * Toggles a node's optional bonus image, either at once or with a scale tween whose time and
 * easing come from the public fields. A missing bonusImg makes both calls do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class GolfStreakNode.
/// </summary>
public class GolfStreakNode : MonoBehaviour
{
    public Text label;
    public Image tickImg;
    public Image bonusImg;

	public float scaleTime = 1f;
	public Anims.Modes scaleMode = Anims.Modes.Spring;

	public float scaleOutTime = 0.5f;
	public Anims.Modes scaleOutMode = Anims.Modes.EaseIn;

    public void showBonus (bool animated)
    {
		if (bonusImg == null)
			return;
		
		// The image is activated even when not animated, so a static show appears at full size.
		bonusImg.gameObject.Activate ();
        if (animated)
        {
			bonusImg.gameObject.Activate ();
			StartCoroutine (Anims.scale (bonusImg.transform, 0f, 1f, scaleTime, 0f, scaleMode, null, null));
        }
        else
        {
			bonusImg.transform.localScale = Vector3.one;
        }
    }
		
    public void hideBonus (bool animated)
    {
		if (bonusImg == null)
			return;
		
        if (animated)
        {
			// The image is activated first so the shrink is visible even if it was hidden. The
			// completion callback deactivates it only after the scale reaches zero.
			bonusImg.gameObject.Activate ();
			StartCoroutine (Anims.scale (bonusImg.transform, 1f, 0f, scaleOutTime, 0f, scaleOutMode, () => {
				bonusImg.gameObject.Deactivate ();
			}, null));
        }
        else
        {
			bonusImg.gameObject.Deactivate ();
        }
    }
}
