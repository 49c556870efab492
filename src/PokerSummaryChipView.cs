/*
 * Shows one chip by activating it, then either fading, spinning and sliding it in together or
 * simply setting it fully opaque.
 */
using UnityEngine;

public class PokerSummaryChipView : MonoBehaviour
{
    public GameObject chipParent;

    public Vector3 moveStart = new Vector3(-100, 0, 0);
    public Vector3 moveEnd = new Vector3(0, 0, 0);
    public float moveTime = 1f;
    public Anims.Modes moveMode = Anims.Modes.EaseIn;

    public Vector3 rotStart = new Vector3(360 * 3, 0, 0);
    public Vector3 rotEnd = new Vector3(0, 0, 0);
    public Anims.Modes rotMode = Anims.Modes.Linear;

    public void show(bool animated)
    {
        chipParent.Activate();

        if (animated)
        {

            // The spin also uses moveTime, and a light impact fires when the fade finishes. With
            // the defaults the chip turns 1080 degrees about X while sliding from x = -100 to 0.
            StartCoroutine(Anims.fadeIn(chipParent, 0.3f, 0, Anims.Modes.EaseInOut, () => { AudioModel.TriggerImpact(AudioModel.Impact.Light); }));
            StartCoroutine(Anims.rotate(chipParent.transform, rotStart, rotEnd, moveTime, 0, rotMode));
            StartCoroutine(Anims.localMove(chipParent.transform, moveStart, moveEnd, moveTime, 0, moveMode));
        }
        else
        {
            Tools.setAlpha(chipParent, 1f);
        }
    }

    public void hide()
    {
        chipParent.Deactivate();
    }
}
