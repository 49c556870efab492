/*
 * Plays the home intro, each variant's intro, the menu slide and action sheet, and a won game's
 * summary, each from a fresh Play.Start, checking which objects exist, their transforms and their
 * labels as time is waited out.
 */
using UnityEngine;
using Xunit;

public class IntroTests
{
    [Fact]
    public void TheHomeIntroDropsTheCardsPopsTheButtonsAndStartsTheMusic()
    {
        Play.Start(AppModel.HomeScene);
        HomeCardMover m = Object.FindObjectOfType<HomeCardMover>();
        // At start the buttons sit at zero scale and the Klondike cards 500 units up; six seconds
        // later both have tweened to scale 1 and height 0.
        Assert.All(m.buttons, b => Assert.Equal(0f, b.localScale.x));
        Assert.All(m.klondikeCards, c => Assert.Equal(500f, c.localPosition.y));
        Assert.DoesNotContain("PlayLabel", Play.Do("show"));
        Assert.True(Play.Find<AudioSource>("music").isPlaying);

        Play.Do("wait 6");
        Assert.All(m.buttons, b => Assert.Equal(1f, b.localScale.x, 3));
        Assert.All(m.klondikeCards, c => Assert.Equal(0f, c.localPosition.y, 3));
        Assert.Contains("PlayLabel: Pick a game", Play.Do("show"));
    }

    [Theory]
    [InlineData(AppModel.GameConfig.Blitz21, "BlitzIntro")]
    [InlineData(AppModel.GameConfig.Poker, "PokerIntro")]
    [InlineData(AppModel.GameConfig.Cribbage, "CribbageIntro")]
    public void EachVariantRunsItsOwnIntroBesideTheButtonsAndMusic(AppModel.GameConfig config, string intro)
    {
        // The active configuration is global, so the finally block puts Klondike back for the
        // tests that follow, which run one at a time.
        TetherBuildConfig.Instance.ActiveConfig = config;
        try {
            Play.Start(AppModel.HomeScene);
            Play.Do("wait 7");
            // Exactly one of the three intro objects exists: the one named for the configuration.
            foreach (string name in new[] { "BlitzIntro", "PokerIntro", "CribbageIntro" })
                Assert.Equal(name == intro, GameObject.Find(name) != null);
            Assert.All(Object.FindObjectOfType<HomeCardMover>().buttons, b => Assert.Equal(1f, b.localScale.x, 3));
            Assert.True(Play.Find<AudioSource>("music").isPlaying);
            // Blitz21 is checked by BlitzLetter4 reaching full scale; the other variants by a
            // Studios label in the show output.
            if (config == AppModel.GameConfig.Blitz21)
                Assert.Equal(1f, GameObject.Find("BlitzLetter4").transform.localScale.x, 3);
            else
                Assert.Contains("Studios", Play.Do("show"));
        } finally {
            TetherBuildConfig.Instance.ActiveConfig = AppModel.GameConfig.Klondike;
        }
    }

    [Fact]
    public void TheMenuSlidesThePlayPanelAsideAndBackAndTheActionSheetOpensAndCancels()
    {
        Play.Start(AppModel.HomeScene);
        Transform front = GameObject.Find("SoloPanel").transform;
        Play.Do("click Menu");
        Assert.True(GameObject.Find("GamesMenu") != null);
        // Opening the menu moves the solo panel to x 892 at 0.8 scale; MenuReturn restores x 0 and
        // scale 1.
        Assert.Equal(892f, front.localPosition.x, 1);
        Assert.Equal(0.8f, front.localScale.x, 3);

        Play.Do("click Options");
        Assert.Contains("[Cancel]", Play.Do("show"));
        Play.Do("click Cancel");
        Assert.True(GameObject.Find("ActionSheet") == null);

        Play.Do("click MenuReturn");
        Assert.True(GameObject.Find("GamesMenu") == null);
        Assert.Equal(0f, front.localPosition.x, 3);
        Assert.Equal(1f, front.localScale.x, 3);
    }

    [Fact]
    public void AWonGameShowsItsSummaryWithTheSparksFlying()
    {
        Play.Start("Klondike", 3, "FTUE_seen");
        // Jumps straight to the controller's end-game step with 3, so no moves are played.
        Object.FindObjectOfType<SolitaireGameController>().confirmEndGame(3); // the end of the win path
        Play.Do("wait 5");
        Assert.Equal("Game Complete", Play.Find<TMPro.TMP_Text>("SummaryTitle").text);
        Spark[] sparks = Play.Find<SparkThrower>("Celebration").GetComponentsInChildren<Spark>();
        Assert.True(sparks.Length >= 10);
        // At least one spark is still alive and below full scale after five seconds.
        Assert.Contains(sparks, s => s.Alive && s.transform.localScale.x < 1f);
    }
}
