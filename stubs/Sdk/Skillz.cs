// Stand-in for the Skillz SDK for Unity (not available here): LaunchSkillz plays a practice match at once,
// and after the final score the player leaves Skillz at once (there is no lobby), which reaches skillzWillExit.
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace SkillzSDK
{
    public class Match
    {
        /// <summary>
        /// LaunchSkillz sets only IsCash (false) here, while the SDK's Match also describes the
        /// match and its players.
        /// </summary>
        public bool? IsCash { get; internal set; }
        public float? EntryCash { get; internal set; }
        public int? EntryPoints { get; internal set; }
    }

    public class Player { }
}

public static class SkillzDelegate
{
    internal static SkillzMatchDelegate assigned;

    public static void AssignSkillzDelegate(SkillzMatchDelegate matchDelegate)
    {
        assigned = matchDelegate;
    }
}

public static class SkillzCrossPlatform
{
    // Setting: the rules of the next match, e.g. "RoundTime=120;DrawCards=1" (none when unset).
    const string MatchRulesVariable = "SKILLZ_MATCH_RULES";

    static int matchCount;
    static bool matchInProgress;
    static Hashtable matchRules;
    static System.Random random = new System.Random(0);
    internal static float sfxVolume = 1f, musicVolume = 1f;

    public static void LaunchSkillz(SkillzMatchDelegate matchDelegate)
    {
        matchCount++;
        random = new System.Random(matchCount);
        matchRules = new Hashtable();
        string setting = System.Environment.GetEnvironmentVariable(MatchRulesVariable) ?? "";
        foreach (string rule in setting.Split(';')) {
            string[] pair = rule.Split('=', 2);
            if (pair.Length == 2) {
                matchRules[pair[0].Trim()] = pair[1].Trim();
            }
        }
        matchInProgress = true;
        Debug.Log("[Skillz] match started (practice)");
        (matchDelegate ?? SkillzDelegate.assigned).matchWillBegin(new SkillzSDK.Match { IsCash = false });
    }

    public static bool IsMatchInProgress()
    {
        return matchInProgress;
    }

    public static Hashtable GetMatchRules()
    {
        return matchRules;
    }

    public static void AbortMatch()
    {
        matchInProgress = false;
        Debug.Log("[Skillz] match aborted");
    }

    /// <summary>
    /// Only logged here; the SDK sends the running score to Skillz.
    /// </summary>
    public static void UpdatePlayersCurrentScore(int score)
    {
        Debug.Log("[Skillz] current score " + score);
    }

    public static void UpdatePlayersCurrentScore(float score)
    {
        Debug.Log("[Skillz] current score " + score.ToString(CultureInfo.InvariantCulture));
    }

    public static void ReportFinalScore(int score)
    {
        matchInProgress = false;
        Debug.Log("[Skillz] final score " + score);
        SkillzDelegate.assigned.skillzWillExit();
    }

    public static void ReportFinalScore(float score)
    {
        matchInProgress = false;
        Debug.Log("[Skillz] final score " + score.ToString(CultureInfo.InvariantCulture));
        SkillzDelegate.assigned.skillzWillExit();
    }

    /// <summary>
    /// Returns an empty Player, while the SDK gives the signed-in player's details.
    /// </summary>
    public static SkillzSDK.Player GetPlayer()
    {
        return new SkillzSDK.Player();
    }

    public static void setSFXVolume(float volume)
    {
        sfxVolume = volume;
    }

    public static void setSkillzMusicVolume(float volume)
    {
        musicVolume = volume;
    }

    // Seeded from the match number, so both players of one match get the same values.
    public static class Random
    {
        public static float Value()
        {
            return (float)random.NextDouble();
        }

        public static float Range(float min, float max)
        {
            return min + Value() * (max - min);
        }

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }

        public static Vector3 InsideUnitSphere()
        {
            return OnUnitSphere() * Mathf.Pow(Value(), 1f / 3f);
        }

        public static Vector2 InsideUnitCircle()
        {
            float angle = Value() * 2f * Mathf.PI, radius = Mathf.Sqrt(Value());
            return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
        }

        public static Vector3 OnUnitSphere()
        {
            float z = Range(-1f, 1f), angle = Value() * 2f * Mathf.PI, r = Mathf.Sqrt(1f - z * z);
            return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
        }

        public static Quaternion RotationUniform()
        {
            float u = Value(), v = Value() * 2f * Mathf.PI, w = Value() * 2f * Mathf.PI;
            float a = Mathf.Sqrt(1f - u), b = Mathf.Sqrt(u);
            return new Quaternion(a * Mathf.Sin(v), a * Mathf.Cos(v), b * Mathf.Sin(w), b * Mathf.Cos(w));
        }

        public static Quaternion Rotation()
        {
            return RotationUniform();
        }
    }
}
