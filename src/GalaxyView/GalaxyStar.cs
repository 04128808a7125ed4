/*
 * Holds one star system's body list and, on request, builds a separate scene containing inactive
 * copies of those bodies. That scene can later be unloaded asynchronously, or activated and merged
 * into another scene. IsLoaded is true from preload until the unload finishes, or after a merge,
 * and a pending unload blocks new preloads. GalaxyStarBody holds the serialized data for each
 * body, including its discovery progress.
 */
using LORVEVEX.Common;
using LORVEVEX.Utility;
using LORVEVEX.Utility.Scenes;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityExtensions;

#nullable enable

namespace LORVEVEX.GalaxyView
{
    /// <summary>
    /// This is a singular star system. It keeps track of one star and its bodies and on
    /// request preloads the star to be in view and handling positions for it.
    /// </summary>
    [ExecuteInEditMode]
    public class GalaxyStar : MonoBehaviour
    {
        // This star's own variables
        [SerializeField] private string starName;

        [SerializeField] private GalaxyStarBody[] bodies;

        /// <summary>
        /// Non-null from UnloadScene until Unity reports the unload complete. PreloadScene and
        /// UnloadScene both refuse to start while it is set.
        /// </summary>
        private AsyncOperation? sceneUnloadOperation = null;
        private Optional<Scene> myScene = Optional<Scene>.Empty;

        [SerializeField] private TextMesh? labelText;

        /// <summary>
        /// Set once the bodies are merged into another scene; it keeps IsLoaded true after myScene
        /// is cleared.
        /// </summary>
        private bool isCurrentScene = false;

        #region Properties
        /// <summary>
        /// Returns whether a star has a scene loaded. The scene can be the actual star scene
        /// if the ship is the starmap. Or it can be a preloaded inactive scene containing
        /// the star big objects.
        /// </summary>
        public bool IsLoaded => this.isCurrentScene || this.myScene.HasValue;

        public string StarName => starName;

        public bool IsCurrentScene => isCurrentScene;

        /// <summary>
        /// The largest XZ distance of any body's Position from the origin, or 0 with no bodies.
        /// Example: bodies at (300,5,400) and (100,0,0) give 500.
        /// </summary>
        public float EdgeDistance
        {
            get
            {
                if (!this.bodies.Any())
                {
                    return 0;
                }

                return this.bodies.Max(b => b.Position.WithoutY().magnitude);
            }
        }

        public GalaxyStarBody[] Bodies => this.bodies;
        #endregion Properties

        /// <summary>
        /// Bodies are instantiated inactive, so the preloaded scene shows nothing until
        /// MergeBodiesInto activates them.
        /// </summary>
        public void PreloadScene()
        {
            if (this.IsLoaded || this.sceneUnloadOperation != null)
            {
                return;
            }

            var currentScene = SceneManager.GetActiveScene();

            var myNewScene = SceneManager.CreateScene(this.starName);
            this.bodies.ForEach(body =>
            {
                var bodyObj = UnityEngine.Object.Instantiate(body.Prefab, body.Position, Quaternion.identity);
                bodyObj.gameObject.SetActive(false);
                bodyObj.name = body.Name;

                var namedObject = bodyObj.FindComponent<NamedObject>();
                namedObject.IfPresent(no => { no.displayName = body.Name; });

                bodyObj.localScale = body.Scale;

                SceneManager.MoveGameObjectToScene(bodyObj.gameObject, myNewScene);
            });

            // Restores the previously active scene so the active scene is unchanged after the
            // preload.
            SceneManager.SetActiveScene(currentScene);

            this.myScene = Optional<Scene>.Of(myNewScene);
        }

        /// <summary>
        /// isCurrentScene is cleared at once, but IsLoaded stays true until the completion callback
        /// clears myScene.
        /// </summary>
        public void UnloadScene()
        {
            if (!this.myScene.HasValue || this.sceneUnloadOperation != null)
            {
                return;
            }

            this.sceneUnloadOperation = SceneManager.UnloadSceneAsync(this.myScene.Value);
            this.sceneUnloadOperation.completed += (AsyncOperation operation) =>
            {
                this.myScene = Optional<Scene>.Empty;
                this.sceneUnloadOperation = null;
            };

            isCurrentScene = false;
        }

        public void MergeBodiesInto(Scene targetScene)
        {
            // While an unload is still pending, myScene stays set, so its bodies are merged.
            if (!IsLoaded)
            {
                PreloadScene();
            }

            // Activates every root object and then merges. After that, myScene is empty and only
            // isCurrentScene keeps IsLoaded true.
            this.myScene.Value.GetRootGameObjects().ForEach(bodyObj =>
            {
                bodyObj.SetActive(true);
            });

            SceneManager.MergeScenes(this.myScene.Value, targetScene);
            this.myScene = Optional<Scene>.Empty;

            isCurrentScene = true;
        }
    }

    [Serializable]
    public class GalaxyStarBody
    {
        [SerializeField] private string name;
        [SerializeField] private string description;
        [SerializeField] private Transform prefab;
        [SerializeField] private Vector3 position;
        [SerializeField] private Vector3 scale;
        [SerializeField] private Discovery[] discoveries;

        [SerializeField] private bool showOnList = true;
        [SerializeField] private Color imageColor = Color.white;

        #region Properties
        public string Name => this.name;
        public string Description => this.description;
        public Transform Prefab => this.prefab;
        public Vector3 Position => this.position;
        public Vector3 Scale => this.scale;

        public bool ShowOnList => showOnList;

        public Discovery[] Discoveries => discoveries;

        /// <summary>
        /// The division is done in floating point before flooring, so 1 of 3 achieved gives 33. A
        /// body with no discoveries counts as 100.
        /// </summary>
        public int DiscoveredPercent => discoveries.Any()
            ? Mathf.FloorToInt(100f * discoveries.Count(d => d.Achieved) / discoveries.Length)
            : 100;

        public Color ImageColor => imageColor;
        #endregion Properties
    }
}
