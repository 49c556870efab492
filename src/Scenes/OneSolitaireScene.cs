/*
 * Builds the One Solitaire scene on top of KlondikeScene.Board, reusing Klondike's controller,
 * stacks and views and setting the controller's override flag. The controls it adds are created
 * with a null onClick and act only through the signal name WithSignal gives them. The help steps,
 * pause, end and settings dialogs are full-frame objects with a CanvasGroup, and the countdown
 * view is added last.
 */
using UnityEngine;
using UnityEngine.UI;
using static Scenes.GameKit;
using static Scenes.KlondikeScene;
using static Scenes.SceneKit;

namespace Scenes
{
    /// <summary>
    /// One Solitaire: Klondike's board on a controller that signals the last seconds, driven by
    /// SignalButtons Pause, Settings, HelpSteps and EndGame and the common dialogs they open, with the
    /// countdown view.
    /// </summary>
    public static class OneSolitaireScene
    {
        public static void Build()
        {
            SolitaireGameController c = Board("OneSolitaire");
            c.isOneSoliatireOverride = true;
            Transform canvas = c.transform.parent;
            WithSignal(Btn("Pause", canvas, null, -450, 880), "PauseGameSignal");
            WithSignal(Btn("Settings", canvas, null, 300, 780), "RequestSettingsSignal");
            // This EndGame Button sits where KlondikeScene.Build puts its own, but it raises a
            // signal instead of calling the controller.
            WithSignal(Btn("EndGame", canvas, null, 300, -880), "RequestEndGameSignal");

            // The help opens on HelpSteps; its last page closes it with ResumeGameSignal as well.
            c.helpView = Help(canvas, null, Rules, -450, -880);
            // This takes the canvas's newest child, so nothing may be added to the canvas between
            // the Help call and this line, or the wrong object gets the signal and the name.
            WithSignal(canvas.GetChild(canvas.childCount - 1).GetComponent<Button>(), "RequestHelpStepsSignal").name = "HelpSteps";
            // Rules holds two strings, so this is the page at index 1.
            WithSignal(c.helpView.pages[Rules.Length - 1].button, "ResumeGameSignal");
            GameObject help = Obj("HelpStepsDialog", canvas, 0, 0, 1080, 1920);
            CommonHelpStepsDialog h = help.AddComponent<CommonHelpStepsDialog>();
            h.CanvasGroup = help.AddComponent<CanvasGroup>();
            h.InstructionsView = c.helpView;

            // The returned dialog is not kept; it stays in the scene under the canvas.
            PauseDialog(canvas);

            GameObject end = Obj("EndDialog", canvas, 0, 0, 1080, 1920);
            CommonEndGameDialog e = end.AddComponent<CommonEndGameDialog>();
            e.CanvasGroup = end.AddComponent<CanvasGroup>();
            e.DialogTransform = Img("EndWindow", end.transform, 0, 0, 800, 600).transform;
            Label("EndTitle", e.DialogTransform, "End this game?", 0, 150);
            WithSignal(Btn("GiveUp", e.DialogTransform, null, -200, -150), "EndGameSignal");
            // KeepPlaying sends the same ResumeGameSignal as Continue, CloseSettings and the
            // help's last page.
            WithSignal(Btn("KeepPlaying", e.DialogTransform, null, 200, -150), "ResumeGameSignal");

            GameObject settings = Obj("SettingsDialog", canvas, 0, 0, 1080, 1920);
            CommonSettingsDialog s = settings.AddComponent<CommonSettingsDialog>();
            s.CanvasGroup = settings.AddComponent<CanvasGroup>();
            s.DialogTransform = Img("SettingsWindow", settings.transform, 0, 0, 800, 600).transform;
            Label("SettingsTitle", s.DialogTransform, "Settings", 0, 250);
            CommonSettingsPanel p = Add<CommonSettingsPanel>("SettingsPanel", s.DialogTransform, 0, 0, 800, 600);
            p.audioSlider = Slide("SettingsSound", p.transform, p.SetVolumeAudio);
            p.audioOnImage = Img("SettingsSoundOn", p.transform);
            p.audioOffImage = Img("SettingsSoundOff", p.transform);
            p.musicSlider = Slide("SettingsMusic", p.transform, p.SetVolumeMusic);
            p.musicOnImage = Img("SettingsMusicOn", p.transform);
            p.musicOffImage = Img("SettingsMusicOff", p.transform);
            // The haptic Button's own transform is the track that holds the knob, the on and off
            // images and the fill.
            Transform track = Btn("SettingsHaptic", p.transform, p.ToggleHaptic, 0, -150).transform;
            p.hapticToggleBtn = Img("HapticKnob", track, 0, 0, 40, 40);
            p.hapticOn = Img("HapticOn", track);
            p.hapticOff = Img("HapticOff", track);
            p.hapticOnFill = Obj("HapticFill", track);
            WithSignal(Btn("CloseSettings", s.DialogTransform, null, 0, -250), "ResumeGameSignal");

            // The countdown sits 300 pixels above the centre of the frame.
            CountDownView countdown = Add<CountDownView>("CountDown", canvas, 0, 300, 300, 300);
            countdown.Label = TmpLabel("CountDownLabel", countdown.transform);
        }
    }
}
