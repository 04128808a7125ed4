/*
 * Copies a scene at runtime. Clone makes a new scene named after the source plus " save",
 * instantiates each source root into it, and then turns back on the source roots that were active.
 * WalkObject copies an object tree one object at a time, parenting each copy under its copied
 * parent in the target scene.
 */
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LORVEVEX.Utility
{
    /// <summary>
    /// Hey! Maybe someone smart will find a way to clone scenes at runtime in the future.
    /// </summary>
    public static class SceneCloner
    {
        public static Scene Clone(Scene sceneToClone)
        {
            // Captured before DisableScene runs, so only the roots that were active beforehand are
            // reactivated at the end.
            GameObject[] activeRoots = System.Array.FindAll(sceneToClone.GetRootGameObjects(), o => o.activeSelf);
            SceneHelper.DisableScene(sceneToClone);

            Scene newScene = SceneManager.CreateScene(sceneToClone.name + " save");

            GameObject[] rootGameObjects = sceneToClone.GetRootGameObjects();
            foreach (var obj in rootGameObjects)
            {
                // The original is moved into the new scene only for the copy and is moved back
                // right after, so it stays in its own scene.
                SceneManager.MoveGameObjectToScene(obj, newScene);
                Object.Instantiate(obj, newScene);
                SceneManager.MoveGameObjectToScene(obj, sceneToClone);
            }

            foreach (var obj in activeRoots)
            {
                obj.SetActive(true);
            }

            return newScene;
        }

        /// <summary>
        /// It's hecking recursive but it don't work
        /// </summary>
        /// <param name="sourceObject"></param>
        /// <param name="parentInNewScene"></param>
        /// <param name="newScene"></param>
        private static void WalkObject(GameObject sourceObject, Transform parentInNewScene, Scene newScene)
        {
            GameObject clonedObject = Object.Instantiate(sourceObject, sourceObject.transform.position, sourceObject.transform.rotation);
            SceneManager.MoveGameObjectToScene(clonedObject, newScene);
            if (parentInNewScene != null)
            {
                clonedObject.transform.SetParent(parentInNewScene, true);
            }

            foreach (Transform child in sourceObject.transform.Children())
            {
                WalkObject(child.gameObject, clonedObject.transform, newScene);
            }
        }
    }
}
