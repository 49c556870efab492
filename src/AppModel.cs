using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The app's games and scenes. The active game and Skillz come from the TetherBuildConfig asset.
/// </summary>
public class AppModel
{
    public enum GameConfig
    {
        Backgammon, Basketball, Blitz21, Bubble, Chessy, Cribbage, CubeCube, Freecell, Golf, GolfSolitaire, Klondike,
        Marble, MatchGame, OneSolitaire, Pipe, Poker, Pyramid, Question, Spider, Sweeper, ThreeSQ, TriPeaks, Word, WordMatch
    }

    public const string HomeScene = "Home";
    public const string AmplitudeId = "";

    public static AppModel Instance { get; } = new AppModel();

    public static GameConfig ActiveConfig => TetherBuildConfig.Instance.ActiveConfig;
    public static bool SkillzEnabled => TetherBuildConfig.Instance.SkillzEnabled;

    public string gameCenterLeaderboardId = "";
    public string playGamesLeaderboardId = GPGSIds.leaderboard_high_score;

    /// <summary>
    /// Each game's scene is named after its config, e.g. Klondike -> "Klondike".
    /// </summary>
    public static string GameScene(GameConfig config) => config.ToString();

    public static string AppTitle(GameConfig config) => config.ToString();

    public static IEnumerable<GameConfig> GameConfigs() => (GameConfig[])Enum.GetValues(typeof(GameConfig));

    public static List<string> GetAppTitles() => GameConfigs().Select(AppTitle).ToList();

    public static GameConfig GetGameConfigForAppTitle(string title) => GameConfigs().First(c => AppTitle(c) == title);

    /// <summary>
    /// The store page searched by the game's title: Galaxy Store when asked, else Google Play.
    /// </summary>
    public static string AppTrackingLink(GameConfig config, bool galaxyStore)
    {
        string title = Uri.EscapeDataString(AppTitle(config));
        return galaxyStore ? "https://galaxystore.samsung.com/search?q=" + title
                           : "https://play.google.com/store/search?c=apps&q=" + title;
    }

    /// <summary>
    /// Server responses may carry new leaderboard ids; absent keys keep the current ones.
    /// </summary>
    public void loadFromJson(Dictionary<string, object> data)
    {
        gameCenterLeaderboardId = Tools.parseJson("gameCenterLeaderboardId", data, gameCenterLeaderboardId);
        playGamesLeaderboardId = Tools.parseJson("playGamesLeaderboardId", data, playGamesLeaderboardId);
    }
}
