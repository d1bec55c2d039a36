// Stand-in for Unity's SceneManager: scenes are built by code registered with StandIn.Player.RegisterScene.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.QueueSceneOp(sceneName, mode, true);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.QueueSceneOp(sceneName, LoadSceneMode.Single, false);
    }
}
