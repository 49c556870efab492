using System;
using UnityEngine;
using Sirenix.OdinInspector;

#if UNITY_EDITOR
using UnityEditor;
#endif

[CreateAssetMenu(fileName = "New Config", menuName = "Tether/New Build Config")]
public class TetherBuildConfig : ScriptableObject
{
    #region Singleton Stuff
    private static TetherBuildConfig _instance = null;
    public static TetherBuildConfig Instance
    {
        get
        {
            if (_instance == null)
            {
                TetherBuildConfig[] configs = Resources.LoadAll<TetherBuildConfig>("");

                if (configs.Length > 0)
                {
                    _instance = configs[0];
                }

            }

            return _instance;
        }
    }
    #endregion

    #region version functions

    /// <summary>
    /// Returns version associated with game param
    /// </summary>
    public Vector3Int getVersion(AppModel.GameConfig which)
    {
        switch (which)
        {
            case AppModel.GameConfig.Backgammon:
                return versionBackgammon;
            case AppModel.GameConfig.Basketball:
                return versionBasketball;
            case AppModel.GameConfig.Blitz21:
                return version21Blitz;
            case AppModel.GameConfig.Bubble:
                return versionBubble;
            case AppModel.GameConfig.Cribbage:
                return versionCribbage;
            case AppModel.GameConfig.CubeCube:
                return versionCubeCube;
            case AppModel.GameConfig.Freecell:
                return versionFreecell;
            case AppModel.GameConfig.Golf:
                return versionGolf;
            case AppModel.GameConfig.GolfSolitaire:
                return versionGolfSolitaire;
            case AppModel.GameConfig.Klondike:
                return versionKlondike;
            case AppModel.GameConfig.MatchGame:
                return versionMatchGame;
            case AppModel.GameConfig.Pipe:
                return versionPipe;
            case AppModel.GameConfig.Poker:
                return versionPoker;
            case AppModel.GameConfig.Pyramid:
                return versionPyramid;
            case AppModel.GameConfig.Question:
                return versionQuestion;
            case AppModel.GameConfig.Spider:
                return versionSpider;
            case AppModel.GameConfig.ThreeSQ:
                return versionThreeSquare;
            case AppModel.GameConfig.Word:
                return versionWord;
            case AppModel.GameConfig.WordMatch:
                return versionWordRace;
            case AppModel.GameConfig.Marble:
                return versionMarble;
            case AppModel.GameConfig.Sweeper:
                return versionSweeper;
            case AppModel.GameConfig.Chessy:
                return versionChess;
            case AppModel.GameConfig.OneSolitaire:
                return versionOneSolitaire;
            default:
                return Vector3Int.zero;
        }
    }

    /// <summary>
    /// Sets version assciated with game param
    /// </summary>
    public void setVersion(AppModel.GameConfig which, Vector3Int vers)
    {
        switch (which)
        {
            case AppModel.GameConfig.Backgammon:
                versionBackgammon = vers;
                break;
            case AppModel.GameConfig.Basketball:
                versionBasketball = vers;
                break;
            case AppModel.GameConfig.Blitz21:
                version21Blitz = vers;
                break;
            case AppModel.GameConfig.Bubble:
                versionBubble = vers;
                break;
            case AppModel.GameConfig.Cribbage:
                versionCribbage = vers;
                break;
            case AppModel.GameConfig.CubeCube:
                versionCubeCube = vers;
                break;
            case AppModel.GameConfig.Freecell:
                versionFreecell = vers;
                break;
            case AppModel.GameConfig.Golf:
                versionGolf = vers;
                break;
            case AppModel.GameConfig.GolfSolitaire:
                versionGolfSolitaire = vers;
                break;
            case AppModel.GameConfig.Klondike:
                versionKlondike = vers;
                break;
            case AppModel.GameConfig.MatchGame:
                versionMatchGame = vers;
                break;
            case AppModel.GameConfig.Pipe:
                versionPipe = vers;
                break;
            case AppModel.GameConfig.Poker:
                versionPoker = vers;
                break;
            case AppModel.GameConfig.Pyramid:
                versionPyramid = vers;
                break;
            case AppModel.GameConfig.Question:
                versionQuestion = vers;
                break;
            case AppModel.GameConfig.Spider:
                versionSpider = vers;
                break;
            case AppModel.GameConfig.ThreeSQ:
                versionThreeSquare = vers;
                break;
            case AppModel.GameConfig.Word:
                versionWord = vers;
                break;
            case AppModel.GameConfig.WordMatch:
                versionWordRace = vers;
                break;
            case AppModel.GameConfig.Marble:
                versionMarble = vers;
                break;
            case AppModel.GameConfig.Sweeper:
                versionSweeper = vers;
                break;
            case AppModel.GameConfig.Chessy:
                versionChess = vers;
                break;
            case AppModel.GameConfig.OneSolitaire:
                versionOneSolitaire = vers;
                break;
            default:
                break;
        }
    }

    #endregion

    #region Splash Screens

    /// <summary>
    /// Returns configuration associated with given program
    /// </summary>
    public SplashScreenConfig getSplashScreenConfig(AppModel.GameConfig which)
    {

        switch (which)
        {
            case AppModel.GameConfig.Backgammon:
                return splashConfigBackgammon;
            case AppModel.GameConfig.Blitz21:
                return splashConfig21Blitz;
            case AppModel.GameConfig.Freecell:
                return splashConfigFreecell;
            case AppModel.GameConfig.GolfSolitaire:
                return splashConfigGolfSolitaire;
            case AppModel.GameConfig.Klondike:
                return splashConfigKlondike;
            case AppModel.GameConfig.MatchGame:
                return splashConfigMatchGame;
            case AppModel.GameConfig.OneSolitaire:
                return splashConfigOneSolitaire;
            case AppModel.GameConfig.Poker:
                return splashConfigPoker;
            case AppModel.GameConfig.Pyramid:
                return splashConfigPyramid;
            case AppModel.GameConfig.Spider:
                return splashConfigSpider;
            case AppModel.GameConfig.Cribbage:
                return splashConfigCribbage;
            case AppModel.GameConfig.Basketball:
                return splashConfigBasketball;
            case AppModel.GameConfig.Bubble:
                return splashConfigBubble;
            case AppModel.GameConfig.CubeCube:
                return splashConfigCubeCube;
            case AppModel.GameConfig.Golf:
                return splashConfigGolf;
            case AppModel.GameConfig.Pipe:
                return splashConfigPipe;
            case AppModel.GameConfig.Question:
                return splashConfigQuestion;
            case AppModel.GameConfig.ThreeSQ:
                return splashConfigThreeSquare;
            case AppModel.GameConfig.Word:
                return splashConfigWord;
            case AppModel.GameConfig.WordMatch:
                return splashConfigWordRace;
            case AppModel.GameConfig.Marble:
                return splashConfigMarble;
            case AppModel.GameConfig.Sweeper:
                return splashConfigSweeper;
            case AppModel.GameConfig.Chessy:
                return splashConfigChessy;
            default:
                return null;
        }
    }
    #endregion

    #region Variables

    public bool SkillzEnabled = true;
    public SkillzSDK.Environment SkillzEnvironment = SkillzSDK.Environment.Production;
    public AppModel.GameConfig ActiveConfig = AppModel.GameConfig.Poker;

    [Header("App versions: Major, Minor, Build")]
    [HideInInspector]
    public Vector3Int versionBubble = new Vector3Int(1, 15, 62);

    [HideInInspector]
    public Vector3Int versionCubeCube = new Vector3Int(1, 16, 79);

    [HideInInspector]
    public Vector3Int versionGolf = new Vector3Int(1, 8, 38);

    [HideInInspector]
    public Vector3Int versionPipe = new Vector3Int(1, 11, 50);

    [HideInInspector]
    public Vector3Int versionThreeSquare = new Vector3Int(1, 8, 25);

    [HideInInspector]
    public Vector3Int versionBackgammon = new Vector3Int(1, 0, 1);

    [HideInInspector]
    public Vector3Int versionMatchGame = new Vector3Int(1, 0, 1);

    [HideInInspector]
    public Vector3Int versionCribbage = new Vector3Int(1, 0, 1);

    [HideInInspector]
    public Vector3Int versionMarble = new Vector3Int(0, 0, 1);

    [HideInInspector]
    public Vector3Int versionSweeper = new Vector3Int(0, 0, 1);

    [HideInInspector]
    public Vector3Int versionChess = new Vector3Int(0, 0, 1);

    public Vector3Int version21Blitz = new Vector3Int(1, 6, 37);

    public Vector3Int versionFreecell = new Vector3Int(1, 24, 55);

    public Vector3Int versionKlondike = new Vector3Int(1, 18, 65);

    public Vector3Int versionOneSolitaire = new Vector3Int(0, 0, 1);

    public Vector3Int versionGolfSolitaire = new Vector3Int(1, 7, 27);

    public Vector3Int versionPoker = new Vector3Int(1, 4, 34);

    public Vector3Int versionPyramid = new Vector3Int(1, 17, 47);

    public Vector3Int versionSpider = new Vector3Int(1, 20, 44);

    [HideInInspector]
    public Vector3Int versionBasketball = new Vector3Int(1, 1, 36);

    [HideInInspector]
    public Vector3Int versionQuestion = new Vector3Int(1, 23, 91);
    
    [HideInInspector]
    public Vector3Int versionWord = new Vector3Int(1, 11, 60);
    
    [HideInInspector]
    public Vector3Int versionWordRace = new Vector3Int(1, 7, 35);
    
    #region Splash
    [Title("Splash Screens", horizontalLine: true, bold: true)]
    [HideInInspector]
    public SplashScreenConfig splashConfigBubble;

    [HideInInspector]
    public SplashScreenConfig splashConfigCubeCube;

    [HideInInspector]
    public SplashScreenConfig splashConfigGolf;

    [HideInInspector]
    public SplashScreenConfig splashConfigPipe;

    [HideInInspector]
    public SplashScreenConfig splashConfigThreeSquare;

    [HideInInspector]
    public SplashScreenConfig splashConfigBackgammon;

    [HideInInspector]
    public SplashScreenConfig splashConfigMatchGame;

    [HideInInspector]
    public SplashScreenConfig splashConfigMarble;

    [HideInInspector]
    public SplashScreenConfig splashConfigSweeper;

    [HideInInspector]
    public SplashScreenConfig splashConfigChessy;

    [LabelWidth(100), LabelText("OneSolitaire")]
    public SplashScreenConfig splashConfigOneSolitaire;

    [LabelWidth(100), LabelText("21 Blitz")]
    public SplashScreenConfig splashConfig21Blitz;

    [LabelWidth(100), LabelText("Freecell")]
    public SplashScreenConfig splashConfigFreecell;

    [LabelWidth(100), LabelText("Golf Solitaire")]
    public SplashScreenConfig splashConfigGolfSolitaire;

    [LabelWidth(100), LabelText("Klondike")]
    public SplashScreenConfig splashConfigKlondike;

    [LabelWidth(100), LabelText("Pyramid")]
    public SplashScreenConfig splashConfigPyramid;

    [LabelWidth(100), LabelText("Spider")]
    public SplashScreenConfig splashConfigSpider;

    [LabelWidth(100), LabelText("Cribbage")]
    public SplashScreenConfig splashConfigCribbage;

    [LabelWidth(100), LabelText("Poker")]
    public SplashScreenConfig splashConfigPoker;

    [HideInInspector]
    public SplashScreenConfig splashConfigBasketball;

    [HideInInspector]
    public SplashScreenConfig splashConfigQuestion;

    [HideInInspector]
    public SplashScreenConfig splashConfigWord;

    [HideInInspector]
    public SplashScreenConfig splashConfigWordRace;
    #endregion
    #endregion
}
