/*
 * Drives a settings panel's sound, music and haptic controls from the static AudioModel. Each
 * public handler writes the new value to AudioModel and then calls UpdateFromAudioModel, which
 * repaints every control from the model.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class CommonSettingsPanel : MonoBehaviour
{
    // Sound FX:
    [FoldoutGroup("Sound FX")]
    public Image audioOnImage;
    [FoldoutGroup("Sound FX")]
    public Image audioOffImage;
    [FoldoutGroup("Sound FX")]
    public Slider audioSlider;

    // Music:
    [FoldoutGroup("Music")]
    public Image musicOnImage;
    [FoldoutGroup("Music")]
    public Image musicOffImage;
    [FoldoutGroup("Music")]
    public Slider musicSlider;

    // Haptic:
    [FoldoutGroup("Haptic")]
    public Image hapticToggleBtn;
    [FoldoutGroup("Haptic")]
    public Image hapticOn;
    [FoldoutGroup("Haptic")]
    public Image hapticOff;
    [FoldoutGroup("Haptic")]
    public GameObject hapticOnFill;

    void Start ()
    {
        UpdateFromAudioModel ();
    }
    
    void UpdateFromAudioModel ()
    {
        hapticOn.enabled = AudioModel.hapticEnabled;
        hapticOff.enabled = !AudioModel.hapticEnabled;
        hapticOnFill.SetActive (AudioModel.hapticEnabled);
        // hapticToggleBtn and its parent must be RectTransforms; otherwise both casts throw.
        RectTransform hapticParentRect = (RectTransform)hapticToggleBtn.transform.parent;
        RectTransform rect = (RectTransform)hapticToggleBtn.transform;
        Vector2 d = rect.anchoredPosition;
        // Moves the haptic knob to plus or minus half of the parent's width: a 120-wide parent
        // gives x = 60 when on and -60 when off.
        d.x = AudioModel.hapticEnabled ? hapticParentRect.sizeDelta.x / 2 : hapticParentRect.sizeDelta.x / -2;
        rect.anchoredPosition = d;
        
        audioSlider.value = AudioModel.audioVolume;
        musicSlider.value = AudioModel.musicVolume;
        // The sound and music on/off icons follow the volume, not an enabled flag: exactly 0 shows
        // the off icon.
        audioOnImage.enabled = AudioModel.audioVolume != 0f;
        audioOffImage.enabled = AudioModel.audioVolume == 0f;
        musicOnImage.enabled = AudioModel.musicVolume != 0f;
        musicOffImage.enabled = AudioModel.musicVolume == 0f;
    }
    
    public void SetVolumeAudio (float newVolume)
    {
        AudioModel.setVolumeAudio (newVolume);
        UpdateFromAudioModel ();
    }

    public void SetVolumeMusic (float newVolume)
    {
        AudioModel.setVolumeMusic (newVolume);
        UpdateFromAudioModel ();
    }

    public void ToggleHaptic ()
    {
        AudioModel.enableHaptic (!AudioModel.hapticEnabled);
        UpdateFromAudioModel ();
        // The confirming light impact fires only when haptics were just turned on.
        if (AudioModel.hapticEnabled) {
            AudioModel.TriggerImpact (AudioModel.Impact.Light);
        }
    }
}
