/*
 * Drives a pause screen built on an `AlertDialog`, with a settings sub-panel that slides and fades
 * beside the main panel. `Awake` caches the panel transforms and `CanvasGroup`, and `init`
 * supplies the delegate and audio model and hides the dialog. `show` resets both panels, then
 * shows the dialog. The settings toggle only flips a flag; `Update` moves a timer toward
 * `panelMoveTime` or zero every frame, eases it into a percentage and applies positions, alpha and
 * activation through `setPanelStatus`.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class SolitairePauseView : MonoBehaviour {

    public SolitaireAudioModel audioModel;
    public AlertDialog alertDialog;

    /// <summary>
    /// Maps movement progress to alpha: a move of 0.1 or less gives alpha 0, 0.5 gives 0.5, and 0.9
    /// or more gives 1.
    /// </summary>
    public Vector2 panelFadeRange = new Vector2(0.1f, 0.9f);
    public Anims.Modes panelMoveInMode = Anims.Modes.EaseOut;
    public Anims.Modes panelMoveOutMode = Anims.Modes.EaseIn;
    /// <summary>
    /// Length of the settings timeline. The two scales multiply frame time, so at these values
    /// showing takes 0.5 s and hiding about 0.33 s.
    /// </summary>
    public float panelMoveTime = 0.5f;
    public float panelMoveInScale = 1.0f;
    public float panelMoveOutScale = 1.5f;

    public GameObject panelMain;
    public GameObject panelSettings;
    Transform transformMain;
    Transform transformSettings;

    IPauseViewDelegate gameDelegate;


    //Values when animations are done!
    CanvasGroup canvasGroup;
    public Vector3 mainPanelPosDefault;
    public Vector3 mainPanelPosWithSettings;
    public Vector3 settingsPanelPosShown;
    public Vector3 settingsPanelPosHidden;

    //Settings Panel
    bool settingsShown;
    /// <summary>
    /// Runs from 0 (settings closed) to `panelMoveTime` (fully open) and is clamped at both ends.
    /// </summary>
    float animateSettingsTime;

    //----------------------
    // Setup
    //----------------------
    void Awake() {
        transformMain = panelMain.transform;
        transformSettings = panelSettings.transform;
        canvasGroup = this.GetComponent<CanvasGroup>();
    }

    public void init(IPauseViewDelegate newDelegate, SolitaireAudioModel newAudioModel) {
        this.gameDelegate = newDelegate;
        this.audioModel = newAudioModel;
        
        alertDialog.hide(false);
    }

    private void reset() {
        panelMain.Activate();
        panelSettings.Deactivate();

        settingsShown = false;
        animateSettingsTime = 0f;
        transformMain.localPosition = mainPanelPosDefault;
        // Movement percentage 0 puts the settings panel at `settingsPanelPosShown`;
        // `setPanelStatus` moves it toward `settingsPanelPosHidden` as the percentage rises.
        transformSettings.localPosition = settingsPanelPosShown;
        panelSettings.Deactivate();
    }

    // ----------------------
    // Show
    // ----------------------
    public void hide(bool animated)
    {
        alertDialog.hide(animated);
    }
    
    public void show() {
        this.reset();

        alertDialog.show(true);
    }


    //----------------------
    // Interactions
    //----------------------
    
    /** Toggles the settings panel; Update animates it in or out */
    public void togglePanelSettings() {
        // Only the flag changes here; the next `Update` call starts moving the timer the other way
        // from its current value, so a toggle mid-animation reverses smoothly.
        settingsShown = !settingsShown;
        audioModel.Play(audioModel.endgameHide);
    }


    /// <summary>
    /// This runs every frame even when idle, re-applying the resting state and keeping the panel
    /// deactivated once both percentages reach 0.
    /// </summary>
    void Update() {
        if (settingsShown) {
            updateSettingsShow();
        } else {
            updateSettingsHide();
        }
    }

	private void updateSettingsShow() {
        if (animateSettingsTime < panelMoveTime) {
            animateSettingsTime += Time.deltaTime * panelMoveInScale;
        }

        if (animateSettingsTime > panelMoveTime) {
            animateSettingsTime = panelMoveTime;
        }

        float movePct = Anims.getPct(animateSettingsTime, panelMoveTime, panelMoveInMode);
        float fadePct = Mathf.InverseLerp(panelFadeRange.x, panelFadeRange.y, movePct);

        setPanelStatus(movePct, fadePct);
    }

    private void updateSettingsHide() {
        if (animateSettingsTime > 0) {
            animateSettingsTime -= Time.deltaTime * panelMoveOutScale;
        }

        if (animateSettingsTime <= 0) {
            animateSettingsTime = 0;
        }

        float movePct = Anims.getPct(animateSettingsTime, panelMoveTime, panelMoveOutMode);
        float fadePct = Mathf.InverseLerp(panelFadeRange.x, panelFadeRange.y, movePct);

        setPanelStatus(movePct, fadePct);
    }

    void setPanelStatus(float movePct, float fadePct) {
        transformMain.localPosition = Vector3.Lerp(mainPanelPosDefault, mainPanelPosWithSettings, movePct);
        transformSettings.localPosition = Vector3.Lerp(settingsPanelPosShown, settingsPanelPosHidden, movePct);
        Tools.setAlpha(panelSettings, fadePct);

        // The panel is deactivated only when it is both fully slid back and fully transparent.
        if (Mathf.Approximately(movePct, 0) && Mathf.Approximately(fadePct, 0)) {
            panelSettings.Deactivate();
        } else {
            panelSettings.Activate();
        }
    }

    public void hidePanel() {
        // A fully transparent `CanvasGroup` is treated as already hiding. Without a delegate, the
        // view hides its own dialog.
        if (canvasGroup != null && Mathf.Approximately(canvasGroup.alpha, 0)) {
            //if we're already 'hiding' then don't trigger it again - causes double state changes
            return;
        }

        if (gameDelegate != null) {
            gameDelegate.hidePauseView();
        } else {
            this.hide(true);
        }
    }
}
