// Stand-in for UnityEngine.SceneManagement.SceneManager and UnityEngine.AsyncOperation: loads run at the start of the
// next frame through the builders the host registered with Engine.RegisterScene.
namespace UnityEngine {
    public class AsyncOperation : YieldInstruction {
        internal bool _done;

        public bool isDone => _done;

        public float progress => _done ? 1f : 0f;
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        public static void LoadScene(string sceneName) => LoadScene(Engine.SceneIndex(sceneName));

        public static void LoadScene(int sceneBuildIndex) => Engine.QueueLoad(sceneBuildIndex, null);

        public static AsyncOperation LoadSceneAsync(string sceneName) {
            var op = new AsyncOperation();
            Engine.QueueLoad(Engine.SceneIndex(sceneName), op);
            return op;
        }
    }
}
