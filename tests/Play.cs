using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a scene on a clean engine and plays it through the host's commands.</summary>
public static class Play
{
    public static void Start(string scene, int seed = 1, params string[] prefsSet)
    {
        string dir = Path.Combine(Path.GetTempPath(), "cardgames-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("CARDGAMES_DATA", dir);
        Engine.Reset();
        foreach (string key in prefsSet) PlayerPrefs.SetInt(key, 1);
        UnityEngine.Random.InitState(seed);
        SceneManager.LoadScene(scene);
        Engine.Run(1f);
    }

    public static string Do(string command) => Host.Command(command);

    /// <summary>A stack's cards as the host's `show` prints them (## face down).</summary>
    public static string Cards(string stack) =>
        string.Join(" ", Find<CardStack>(stack).cards.Select(c => c.faceUp ? c.model.ToString() + c.model.SuitString() : "##"));

    public static T Find<T>(string name) where T : Component
    {
        foreach (GameObject g in Engine.AllObjects)
            if (g.name == name && g.activeInHierarchy && g.GetComponent<T>() != null) return g.GetComponent<T>();
        return null;
    }
}
