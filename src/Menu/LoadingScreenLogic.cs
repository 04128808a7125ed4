/*
 * Drives a loading scene whose name is the target scene's name plus " loading". It first disables
 * any current mouse steering and unloads a lingering game-over scene. It then loads the target
 * additively with activation held back and fills a progress image, optionally waiting for any
 * button. Finally it activates the target, makes it the active scene and unloads the loading
 * scene.
 */
using System;
using System.Collections;
using LORVEVEX.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityExtensions;

namespace LORVEVEX.Menu
{
	public class LoadingScreenLogic : BaseSceneLogic
	{
		private static readonly string loadingSuffix = " loading";
		public Text loadingText;
		public Image loadingProgressImage;
		public bool startImmediately;
		/// <summary>
		/// Static, so the value survives across instances; if no loaded scene contains the suffix,
		/// the name found on an earlier run is reused.
		/// </summary>
		private static string currentSceneName;
		private string sceneToLoadName;

		void Start()
		{
			if (Utility.EntityManagers.Instance != null &&
			    Utility.EntityManagers.Instance.SceneLogic != null)
			{
				Utility.EntityManagers.Instance.SceneLogic.DisableMouseSteering();
			}
			
			if (RootLogic.GameOverScene.isLoaded)
			{
				SceneManager.UnloadSceneAsync(RootLogic.GameOverScene);
			}
			sceneToLoadName = sceneToLoad();
			StartCoroutine(doLoadScene());
		}

		private static string sceneToLoad()
		{
			for (var i = 0; i < SceneManager.sceneCount; i++)
			{
				if (SceneManager.GetSceneAt(i).name.Contains(loadingSuffix))
				{
					currentSceneName = SceneManager.GetSceneAt(i).name;
					break;
				}
			}
			// Example: "mission 1 loading" has the suffix at index 9, giving "mission 1". Contains
			// above is case-sensitive, while this IndexOf ignores case.
			return currentSceneName.Substring(0, currentSceneName.IndexOf(loadingSuffix, StringComparison.OrdinalIgnoreCase));
		}

		protected override void doUpdate()
		{
			
		}

		private IEnumerator doLoadScene()
		{
			loadingProgressImage.fillAmount = 0;
			// The mission name is recorded before loading starts.
			RootLogic.Instance.CurrentMissionName = sceneToLoadName;
			var loadOperation = SceneManager.LoadSceneAsync(sceneToLoadName, LoadSceneMode.Additive);
			loadOperation.allowSceneActivation = false;
			// While allowSceneActivation is false, Unity's load progress stops at 0.9. Dividing by
			// 0.9 spreads loading over the full 0 to 1 fill, and waiting for 1 would never end.
			while (loadOperation.progress < 0.9f)
			{
				loadingProgressImage.fillAmount = loadOperation.progress / 0.9f;
				yield return new WaitForEndOfFrame();
			}

			loadingProgressImage.fillAmount = 1;
			if (!startImmediately)
			{
				loadingText.text = "Press any key to start";
				while (!RootLogic.Player.GetAnyButton())
				{
					yield return new WaitForEndOfFrame();
				}
			}

			// The handler is attached before activation is allowed, so it runs when the scene
			// finishes activating.
			loadOperation.completed += OnSceneLoaded;
			loadOperation.allowSceneActivation = true;
		}

		private void OnSceneLoaded(AsyncOperation operation)
		{
			operation.completed -= OnSceneLoaded;
			// SetActiveScene needs a fully loaded scene, which is why this happens in the
			// completed callback rather than right after allowing activation.
			SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneToLoadName));
			SceneManager.UnloadSceneAsync(currentSceneName);
		}
	}
}
