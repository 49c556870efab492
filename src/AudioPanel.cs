/*
 * Binds the audio settings panel's buttons, sliders and images to the static AudioModel state.
 * Each handler first changes AudioModel and then calls updateFromModel, which repaints the
 * toggles, slider values and colors from the model, so the UI keeps no copy of its own. show and
 * hide open and close the panel with fades and report each change to an optional
 * IAudioPanelDelegate, which init supplies.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

/// <summary>
/// Receives open and close notifications from AudioPanel: audioPanelShown after the panel is
/// activated and its fade-in has started, and audioPanelHidden before the fade-out begins.
/// </summary>
public interface IAudioPanelDelegate
{
    void audioPanelShown();
    void audioPanelHidden();
}

public class AudioPanel : MonoBehaviour
{
    /// <summary>
    /// Optional listener; null is allowed and both calls to it are guarded.
    /// </summary>
    public IAudioPanelDelegate panelDelegate;

    // References
    [FoldoutGroup("Refs")]
    public Button panelToggleBtn;
    [FoldoutGroup("Refs")]
    public GameObject panelWindow;
    [FoldoutGroup("Refs")]
    public AudioModel musicAudioModel;
    [FoldoutGroup("Refs")]
    public Image masterToggleOnImage;
    [FoldoutGroup("Refs")]
    public Image masterToggleOffImage;

    // Sound FX:
    [FoldoutGroup("Sound FX")]
    public Image audioOnImage;
    [FoldoutGroup("Sound FX")]
    public Image audioOffImage;

    // Music:
    [FoldoutGroup("Music")]
    public Image musicOnImage;
    [FoldoutGroup("Music")]
    public Image musicOffImage;


    [FoldoutGroup("Sound FX")]
    public Button audioToggleBtn;
    [FoldoutGroup("Music")]
    public Button musicToggleBtn;

    [FoldoutGroup("Sound FX")]
    public Slider audioSlider;
    [FoldoutGroup("Sound FX")]
    public Image audioSliderFill; // Used to change color based on mode
    [FoldoutGroup("Sound FX")]
    public Image audioSliderBG; // Used to change color based on mode

    [FoldoutGroup("Music")]
    public Slider musicSlider;
    [FoldoutGroup("Music")]
    public Image musicSliderFill; // Used to change color based on mode
    [FoldoutGroup("Music")]
    public Image musicSliderBG; // Used to change color based on mode

    // Haptic:
    [FoldoutGroup("Haptic")]
    public Button hapticToggleBtn;
    [FoldoutGroup("Haptic")]
    public GameObject hapticOn;
    [FoldoutGroup("Haptic")]
    public GameObject hapticOff;
    [FoldoutGroup("Haptic")]
    public Text hapticLabel;
    [FoldoutGroup("Haptic")]
    public TMP_Text tm_hapticLabel;

    /// <summary>
    /// Tint for toggles and slider fills in the on state; the slider backgrounds get this color
    /// passed through alpha(0.25f).
    /// </summary>
    [FoldoutGroup("Settings")]
    public Color colorSliderEnabled = Colors.green ();
    [FoldoutGroup("Settings")]
    public Color colorSliderDisabled = Colors.red ();


    void Start ()
    {
        updateFromModel ();
    }

    /// <summary>
    /// Call once after instantiating: stores the delegate, syncs the UI with AudioModel and, by
    /// default, deactivates the panel so the first show() fades it in.
    /// </summary>
    public void init (IAudioPanelDelegate del = null, bool hidden = true)
    {
        panelDelegate = del;
        updateFromModel ();
        if (hidden) {
            gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Rebuilds the whole panel from AudioModel each time instead of patching a single control. The
    /// haptic button and haptic objects are checked for null, but the sound and music controls are
    /// used without checks and must be assigned. forceResumeMusic has an effect only when music is
    /// enabled and musicAudioModel is set.
    /// </summary>
    void updateFromModel (bool forceResumeMusic = false)
    {
        if (AudioModel.hapticEnabled) {
            if (hapticToggleBtn != null) {
                hapticToggleBtn.image.color = colorSliderEnabled;
            }
            if (hapticOn != null) {
                hapticOn.Activate ();
                hapticOff.Deactivate ();
                // The TextMeshPro label takes priority; the legacy Text label is written only when
                // no TMP label is assigned.
                if (tm_hapticLabel != null) {
                    tm_hapticLabel.text = "Haptic feedback ON";
                } else if (hapticLabel != null) {
                    hapticLabel.text = "Haptic feedback ON";
                }
            }
        } else {
            if (hapticToggleBtn != null) {
                hapticToggleBtn.image.color = colorSliderDisabled;
            }
            if (hapticOn != null) {
                hapticOn.Deactivate ();
                hapticOff.Activate ();
                if (tm_hapticLabel != null) {
                    tm_hapticLabel.text = "Haptic feedback OFF";
                } else if (hapticLabel != null) {
                    hapticLabel.text = "Haptic feedback OFF";
                }
            }
        }
        audioSlider.value = AudioModel.audioVolume;
        musicSlider.value = AudioModel.musicVolume;
        if (AudioModel.audioEnabled) {
            audioOnImage.enabled = true;
            audioOffImage.enabled = false;
            audioSliderFill.color = colorSliderEnabled;
            audioToggleBtn.image.color = colorSliderEnabled;
            audioSliderBG.color = colorSliderEnabled.alpha (0.25f);
        } else {
            audioOnImage.enabled = false;
            audioOffImage.enabled = true;
            audioSliderFill.color = colorSliderDisabled;
            audioToggleBtn.image.color = colorSliderDisabled;
            audioSliderBG.color = colorSliderDisabled.alpha (0.25f);
        }
        if (AudioModel.musicEnabled) {
            musicOnImage.enabled = true;
            musicOffImage.enabled = false;
            musicToggleBtn.image.color = colorSliderEnabled;
            musicSliderFill.color = colorSliderEnabled;
            musicSliderBG.color = colorSliderEnabled.alpha (0.25f);
            if (musicAudioModel != null & forceResumeMusic) {
                musicAudioModel.ResumeMusic ();
            }
        } else {
            musicOnImage.enabled = false;
            musicOffImage.enabled = true;
            musicToggleBtn.image.color = colorSliderDisabled;
            musicSliderFill.color = colorSliderDisabled;
            musicSliderBG.color = colorSliderDisabled.alpha (0.25f);
        }


        // The master icon shows on while either channel is enabled; for example, sound off and
        // music on still counts as on.
        bool master = AudioModel.audioEnabled || AudioModel.musicEnabled;
        if (masterToggleOnImage != null) {
            masterToggleOnImage.enabled = master;
        }
        if (masterToggleOffImage != null) {
            masterToggleOffImage.enabled = !master;
        }

    }

    /// <summary>
    /// Acts as a toggle: if the panel is already active, this closes it instead.
    /// </summary>
    public void show ()
    {
        if (gameObject.activeInHierarchy) {
            hide ();
        } else {
            gameObject.SetActive (true);
            StartCoroutine (Anims.fadeIn (panelWindow, 0.3f));
            if (panelDelegate != null) {
                panelDelegate.audioPanelShown ();
            }
        }
    }

    public void hide ()
    {
        // Does nothing when the panel is already inactive. The delegate hears about the close
        // right away, but the object is deactivated only when the 0.2 s fade-out finishes.
        if (gameObject.activeInHierarchy) {
            if (panelDelegate != null) {
                panelDelegate.audioPanelHidden ();
            }

            StartCoroutine (Anims.fadeOut (
                panelWindow, 0.2f, 0f, Anims.Modes.EaseInOut, () => {
                    gameObject.SetActive (false);
                }
            ));
        }
    }

    public void setVolumeAudio (float newVolume)
    {
        AudioModel.setVolumeAudio (newVolume);
        updateFromModel ();
    }

    public void setVolumeMusic (float newVolume)
    {
        // Resume is requested only when music rises from exactly zero: 0 to 0.4 gives true, and
        // 0.2 to 0.5 gives false. The old volume has to be read before setVolumeMusic overwrites
        // it.
        bool forceResumeMusic = AudioModel.musicVolume == 0f && newVolume > 0f;
        AudioModel.setVolumeMusic (newVolume);
        updateFromModel (forceResumeMusic);
    }

    public void toggleAudio ()
    {
        AudioModel.enableAudio (!AudioModel.audioEnabled);
        updateFromModel ();
    }

    public void toggleMusic ()
    {
        AudioModel.enableMusic (!AudioModel.musicEnabled);
        updateFromModel ();
    }

    /// <summary>
    /// Flips the haptic setting and then fires a light impact, whether the new state is on or off.
    /// </summary>
    public void toggleHaptic ()
    {
        AudioModel.enableHaptic (!AudioModel.hapticEnabled);
        updateFromModel ();
        AudioModel.TriggerImpact (AudioModel.Impact.Light);
    }
}
