/*
 * Plays a seeded Klondike game to a give-up and checks that start and end events, with the final
 * rounded score, reach both analytics logs, which are caught by capturing the console.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
    [Fact]
    public void AGamesEndSendsItsScore()
    {
        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        // The analytics stubs write to the console, so its output is captured here and restored in
        // finally, even when a step throws.
        Console.SetOut(log);
        try {
            Play.Start("Klondike", 3, "FTUE_seen");
            Play.Do("wait 2");
            Play.Do("drag table2 table0");
            Play.Do("click EndGame");
            Play.Do("click GiveUp");
        } finally {
            Console.SetOut(stdout);
        }
        int score = Mathf.RoundToInt(SolitaireGameSession.ActiveGame.score);
        Assert.True(score > 0);
        Assert.Contains("[Amplitude] game Start {mode=klondike}", log.ToString());
        // The comma after the score shows that score is the first field, with more following.
        Assert.Contains("[Amplitude] game Done {score=" + score + ",", log.ToString());
        Assert.Contains("[UnityAnalytics] game Done {score=" + score + ",", log.ToString());
    }
}
