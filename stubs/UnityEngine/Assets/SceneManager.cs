// Stand-in for UnityEngine.SceneManagement: the game runs in one scene, so loading a scene only
// logs it.
namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        public static void LoadScene(string sceneName) { Debug.Log("SceneManager.LoadScene(\"" + sceneName + "\"): one scene here, nothing to load."); }
    }
}
