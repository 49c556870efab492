/*
 * Match runs a home-scene session with Skillz turned on. The match rules come from an environment
 * variable, and console output is captured while the commands run. The finally block restores
 * stdout, the Skillz flag and the variable even if a command throws, so later tests start from
 * defaults. The captured log is returned, so tests can check which lines were printed and in what
 * order.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SkillzTests
{
    static string Match(string rules, params string[] commands)
    {
        Environment.SetEnvironmentVariable("SKILLZ_MATCH_RULES", rules);
        TetherBuildConfig.Instance.SkillzEnabled = true;
        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(log);
        try {
            Play.Start(AppModel.HomeScene, 3, "FTUE_seen");
            foreach (string c in commands) Play.Do(c);
        } finally {
            Console.SetOut(stdout);
            TetherBuildConfig.Instance.SkillzEnabled = false;
            Environment.SetEnvironmentVariable("SKILLZ_MATCH_RULES", null);
        }
        return log.ToString();
    }

    [Fact]
    public void AMatchSummarySubmitsTheScoreByItselfAndReturnsHome()
    {
        // With null rules the match runs as practice, and the last wait lets the summary submit
        // the score and go back home with no further click.
        string log = Match(null, "click PlayMultiplayer", "wait 2", "drag table2 table0", "click EndGame", "click GiveUp", "wait 12");
        int score = Mathf.RoundToInt(SolitaireGameSession.ActiveGame.score);
        Assert.True(score > 0);
        Assert.Contains("[Skillz] match started (practice)", log);
        // Joining with NewLine makes the final score line come directly before the Home view log
        // line.
        Assert.Contains("[Skillz] final score " + score + Environment.NewLine + "[Amplitude] view Home", log);
        Assert.False(SkillzCrossPlatform.IsMatchInProgress());
        Assert.Null(TetherSkillzDelegateCommon.lastMatchInfo);
    }

    [Fact]
    public void AMatchRuleSetsTheRoundBeingPlayed()
    {
        Match("RoundTime=120", "click PlayMultiplayer", "wait 2");
        // A RoundTime of 120 shows on the clock as "2:00".
        Assert.Equal("2:00", Play.Find<UnityEngine.UI.Text>("Time").text);
    }
}
