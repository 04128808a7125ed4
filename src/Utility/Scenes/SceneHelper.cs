/*
 * Shows or hides a whole scene by setting each root GameObject active or inactive; children follow
 * their root's state without their own flags changing.
 */
using UnityEngine.SceneManagement;
using UnityExtensions;

namespace LORVEVEX.Utility.Scenes {
    public static class SceneHelper {

        public static void EnableScene(Scene scene) {
            scene.GetRootGameObjects().ForEach(o => o.SetActive(true));
        }

        public static void DisableScene(Scene scene) {
            scene.GetRootGameObjects().ForEach(o => o.SetActive(false));
        }
    }
}
