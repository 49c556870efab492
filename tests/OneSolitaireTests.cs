/*
 * Plays seeded OneSolitaire deals through host commands, checking that the pause, settings, help
 * and end-game dialogs appear and hold input until closed, and that the timed game counts down to
 * Time's Up.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Play;

public class OneSolitaireTests
{

    /// <summary>
    /// Dialogs are shown and hidden by alpha: 1 when open, 0 when closed.
    /// </summary>
    static float Alpha(string dialog) => Play.Find<CanvasGroup>(dialog).alpha;

    [Fact]
    public void ASeededDealPausesThroughItsSignalButton()
    {
        Play.Start("OneSolitaire", 3, "FTUE_seen");
        Play.Do("wait 2");
        SolitaireGameController c = Play.Find<SolitaireGameController>("OneSolitaire");
        Assert.Equal("3D", Cards("table0"));
        Assert.Equal("## ## 2C", Cards("table2"));

        Play.Do("click Pause");
        Assert.Equal(1f, Alpha("PauseDialog"));
        // With input held the drag is ignored; after Continue the same drag lands 2C on 3D.
        Assert.False(c.isInputActive());
        Play.Do("drag table2 table0");
        Assert.Equal("3D", Cards("table0"));

        Play.Do("click Continue");
        Assert.Equal(0f, Alpha("PauseDialog"));
        Play.Do("drag table2 table0");
        Assert.Equal("3D 2C", Cards("table0"));
        Assert.Equal("20", Play.Find<Text>("Score").text);
    }

    [Fact]
    public void SettingsHelpStepsAndEndGameOpenTheirDialogsAndHoldPlay()
    {
        Play.Start("OneSolitaire", 3, "FTUE_seen");
        Play.Do("wait 2");
        SolitaireGameController c = Play.Find<SolitaireGameController>("OneSolitaire");
        Play.Do("click Settings");
        Assert.Equal(1f, Alpha("SettingsDialog"));
        Assert.False(c.isInputActive());
        // The slider's 0.3 is saved as AudioVolume 30 and read back into the slider after the
        // scene reloads.
        Play.Do("slide SettingsSound 0.3");
        Play.Do("click CloseSettings");
        Assert.Equal(0f, Alpha("SettingsDialog"));
        Assert.True(c.isInputActive());
        Assert.Equal(30, PlayerPrefs.GetInt("AudioVolume"));

        Play.Do("click HelpSteps");
        Assert.NotNull(Play.Find<InstructionsView>("HelpView"));
        Assert.False(c.isInputActive());
        Play.Do("click NextPage");
        Play.Do("click CloseHelp");
        Assert.Null(Play.Find<InstructionsView>("HelpView"));
        Assert.True(c.isInputActive());

        Play.Do("click EndGame");
        Assert.Equal(1f, Alpha("EndDialog"));
        Play.Do("click GiveUp");
        Assert.Equal(0f, Alpha("EndDialog"));
        // GiveUp closes the dialog and brings up the Game Over summary.
        Assert.Equal("Game Over", Play.Find<TMP_Text>("SummaryTitle").text);

        SceneManager.LoadScene("OneSolitaire");
        Engine.Run(1f);
        Assert.Equal(0.3f, Play.Find<Slider>("SettingsSound").value, 3);
    }

    [Fact]
    public void TheLastFiveSecondsCountDownThenTimeIsUp()
    {
        Play.Start("OneSolitaire", 3, "FTUE_seen");
        Play.Do("wait 2");
        Play.Do("drag table2 table0"); // the clock runs from the first move
        Play.Do("wait 590");
        TMP_Text label = Play.Find<TMP_Text>("CountDownLabel");
        List<string> shown = new List<string>();
        // Steps 360 frames one at a time, keeping each new non-empty label text once, so the
        // countdown is seen in order without repeats.
        for (int i = 0; i < 12 * 30; i++) {
            Engine.Step();
            if (label.text != "" && shown.LastOrDefault() != label.text) shown.Add(label.text);
        }
        // The label shows 5 down to 1 and nothing else; two seconds later the Time's Up summary
        // appears.
        Assert.Equal(new[] { "5", "4", "3", "2", "1" }, shown);
        Play.Do("wait 2");
        Assert.Equal("Time's Up", Play.Find<TMP_Text>("SummaryTitle").text);
    }
}
