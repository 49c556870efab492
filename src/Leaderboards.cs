using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
#if UNITY_IOS
using UnityEngine.SocialPlatforms.GameCenter;
#endif

public class Leaderboards {
    private static Leaderboards instance = null;
    public static Leaderboards Instance {
        get {
            if (instance == null) {
                instance = new Leaderboards();
            }
            return instance;
        }
    }

    public void recordScore(int score) {
        if (!Social.localUser.authenticated)
            return;

#if UNITY_IOS
        Social.ReportScore(score, AppModel.Instance.gameCenterLeaderboardId, ret => { });
#else
#if UNITY_ANDROID
        GooglePlayGames.PlayGamesPlatform.Instance.ReportScore(score, AppModel.Instance.playGamesLeaderboardId, ret => { });
#endif
#endif
    }
}
