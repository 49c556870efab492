/*
 * Shows a stage banner with optional bonus text. It slides the banner vertically and fades it in,
 * then fades it out after a hold and deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PokerStageView : MonoBehaviour {
    public Text stageText;
    public Text bonusText;
    
    public Vector2 stageEffectDist = new Vector2(-50, -100);
    private float moveTime = 0.5f;
    private Anims.Modes moveMode = Anims.Modes.EaseOut;
    
    public void show(int stage, float bonus) {
        // Stage 4 is treated as the last of four; any other value reads "STAGE n of 4".
        if (stage == 4) {
            stageText.text = "FINAL STAGE";
        }
        else {
            stageText.text = "STAGE " + stage + " of 4";    
        }
        stageText.color = Colors.white();

        // bonus is a multiplier. For example, 1.25 gives (0.25 × 100) = 25 and shows "bonus +25%";
        // 1 or less shows nothing.
        if (bonus > 1) {
            var bonusRounded = Mathf.RoundToInt((bonus-1) * 100);
            bonusText.text = "bonus +" + bonusRounded + "%";
        }
        else {
            bonusText.text = string.Empty;
        }

        var pos1 = Vector3.up * stageEffectDist.x;
        var pos2 = Vector3.up * stageEffectDist.y;
        StartCoroutine(Anims.localMove(transform, pos1, pos2, moveTime, 0, moveMode));
        
        float fadeInTime = 0.3f;
        float fadeOutDelay = 1.0f;
        float fadeOutTime = 0.5f;
        // The fade-out is started in the fade-in's callback and then waits a further second. The
        // object ends deactivated, and Unity cannot start coroutines on an inactive object, so it
        // must be activated before show is called again.
        StartCoroutine(Anims.fadeIn(gameObject, fadeInTime, 0f, Anims.Modes.EaseOut, () => {
            StartCoroutine(Anims.fadeOut(gameObject, fadeOutTime, fadeOutDelay, Anims.Modes.EaseIn, () => {
                gameObject.Deactivate();
            }));
        }));
    }
}
