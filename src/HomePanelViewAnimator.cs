/*
 * Toggles the home screen between a front panel and a back panel, revealing the back by shrinking
 * the front panel and sliding it right. togglePanel starts animatePanel, which blocks further
 * toggles until it ends. It swaps the hamburger and back icons at the start and flips panelIsFront
 * at the end.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class HomePanelViewAnimator : MonoBehaviour
{
    public GameObject frontPanel;
    public GameObject frontReturnButton;
    private RectTransform frontTF;
    private RectTransform parentTF;
    public GameObject backPanel;
    private bool allowInput = true;
    private bool panelIsFront = true;
    public float animTimeToFront = 1f;
    public float animTimeToBack = 1f;
    public Anims.Modes scaleModeToFront = Anims.Modes.EaseInOut;
    public Anims.Modes scaleModeToBack = Anims.Modes.EaseInOut;
    public float scaleMin = 0.8f;
    public float screenRemain = 80;
    public AnimationCurve scaleCurvetoFront;
    public AnimationCurve scaleCurvetoBack;
    public Image hamburgerIcon;
    public Image backIcon;
    private void Awake()
    {
        this.frontTF = this.frontPanel.transform as RectTransform;
        this.parentTF = this.frontTF.parent as RectTransform;
        this.backPanel.Deactivate();
        this.frontReturnButton.Deactivate();
        this.hamburgerIcon.enabled = true;
        this.backIcon.enabled = false;
    }
    public void togglePanel()
    {
        if (!this.allowInput) {
            return;
        }
        this.StartCoroutine(this.animatePanel(!this.panelIsFront));
    }
    private IEnumerator animatePanel(bool toFront)
    {
        this.allowInput = false;
        this.hamburgerIcon.enabled = toFront;
        this.backIcon.enabled = !toFront;
        // The back panel and return button appear before the slide out and are hidden only after
        // the slide back, so the back stays visible under the moving front panel.
        if (!toFront) {
            this.backPanel.Activate();
            this.frontReturnButton.Activate();
        }
        float time = 0f;
        float dur;
        float scaleStart;
        float scaleEnd;
        Vector3 posStart;
        Vector3 posEnd;
        Anims.Modes scaleMode;
        AnimationCurve scaleCurve;
        if (toFront) {
            scaleStart = this.scaleMin;
            scaleEnd = 1f;
            dur = this.animTimeToFront;
            // Returning starts from wherever the panel currently is.
            posStart = this.frontTF.localPosition;
            posEnd = Vector3.zero;
            scaleMode = this.scaleModeToFront;
            scaleCurve = this.scaleCurvetoFront;
        } else {
            scaleStart = 1f;
            scaleEnd = this.scaleMin;
            dur = this.animTimeToBack;
            posStart = Vector3.zero;
            // With centred pivots this leaves screenRemain units of the scaled panel on screen.
            // For a 1080-wide panel and parent with scaleMin 0.8, 540 + 432 - 80 = 892, putting
            // the panel's left edge at 460, 80 short of the parent's right edge.
            float scaledWidth = this.frontTF.rect.width * this.scaleMin * 0.5f;
            float halfParentWidth = this.parentTF.rect.width * 0.5f;
            posEnd = new Vector3(halfParentWidth + scaledWidth - this.screenRemain, 0f, 0f);
            scaleMode = this.scaleModeToBack;
            scaleCurve = this.scaleCurvetoBack;
        }
        while (time < dur) {
            time += Time.deltaTime;
            // Clamping makes the last frame use the exact end percentage; the end state is then
            // set again after the loop, which also covers a zero duration that skips the loop.
            if (time > dur) {
                time = dur;
            }
            var pct = Anims.getPct(time, dur, scaleMode, scaleCurve);
            var scale = Mathf.LerpUnclamped(scaleStart, scaleEnd, pct);
            var pos = Vector3.LerpUnclamped(posStart, posEnd, pct);
            this.frontTF.localScale = scale * Vector3.one;
            this.frontTF.localPosition = pos;
            yield return null;
        }
        this.frontTF.localScale = scaleEnd * Vector3.one;
        this.frontTF.localPosition = posEnd;
        if (toFront) {
            this.backPanel.Deactivate();
            this.frontReturnButton.Deactivate();
        }
        this.panelIsFront = !this.panelIsFront;
        this.allowInput = true;
    }
}
