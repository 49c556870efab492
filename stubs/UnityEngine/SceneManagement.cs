// Stand-in for UnityEngine.SceneManagement (Unity engine, not available here).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
