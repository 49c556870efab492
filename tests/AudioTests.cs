/*
 * Drives the audio panel through clicks and checks that its settings persist and read back, and
 * that haptic impacts reach the plugin only while haptics are on.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AudioTests
{
    [Fact]
    public void PanelSettingsAreKeptAndReadBack()
    {
        Play.Start(AppModel.HomeScene);
        Assert.Equal("ok", Play.Do("click Audio"));
        Play.Do("click ToggleMusic");
        Play.Do("click ToggleHaptic");
        Play.Do("slide SoundVolume 0.2");
        Assert.False(Play.Find<Image>("MusicOn").enabled);
        Assert.True(Play.Find<Image>("MusicOff").enabled);

        // Overwriting the live values first means the asserts below can only pass if loadSettings
        // reads back what the panel stored.
        AudioModel.musicEnabled = AudioModel.hapticEnabled = true;
        AudioModel.audioVolume = 1f;
        Engine.Reset();
        AudioModel.loadSettings();
        Assert.False(AudioModel.musicEnabled);
        Assert.False(AudioModel.hapticEnabled);
        Assert.True(AudioModel.audioEnabled);
        Assert.Equal(0.2f, AudioModel.audioVolume, 3);
        // At volume 0.2 these ends still map through unchanged: 0 stays 0 and 1 stays 1.
        Assert.Equal(0f, AudioModel.EffectiveVolume(0f));
        Assert.Equal(1f, AudioModel.EffectiveVolume(1f));
    }

    [Fact]
    public void HapticsOffStopsImpactsReachingThePlugin()
    {
        Play.Start(AppModel.HomeScene);
        AudioModel.enableHaptic(true);
        AudioModel.TriggerImpact(AudioModel.Impact.Heavy);
        Assert.Single(iOSHapticController.instance.impacts);
        // With haptics off the second heavy impact is dropped, so the plugin still holds just the
        // first.
        AudioModel.enableHaptic(false);
        AudioModel.TriggerImpact(AudioModel.Impact.Heavy);
        Assert.Single(iOSHapticController.instance.impacts);
    }
}
