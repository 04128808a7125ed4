/*
 * Runs the main menu. Start sets the difficulty toggles from stored settings, disables any mouse
 * steering, unloads a leftover game-over scene and loads a rolling demo scene additively behind
 * the menu. Choosing a scenario stores its parameters on RootLogic, fades the demo camera to black
 * for 0.3 s, then unloads the demo and welcome scenes while letting the chosen scene activate.
 * Options open additively over the menu with an opaque black background, and difficulty and
 * tutorial choices are written to MelvoVexSettings.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityExtensions;

namespace LORVEVEX.Menu
{
	public class WelcomeScreenLogic : BaseSceneLogic
	{
		private static readonly string rollingDemoSceneName = "warp rolling demo";

		private Coroutine sceneLoadRoutine;
		[SerializeField] private string versionCheckUrl;
		[SerializeField]
		private Toggle easyDifficultyOption;
		[SerializeField]
		private Toggle normalDifficultyOption;
		[SerializeField]
		private Toggle hardDifficultyOption;

		public bool Td1SkipTutorial
		{
			get { return MelvoVexSettings.Td1SkipTutorial; }
			set
			{
				// Writes are dropped until 0.5 s of unscaled time has passed since the game
				// started; after that every write is stored.
				if (Time.unscaledTime < 0.5) return;
				MelvoVexSettings.Td1SkipTutorial = value;
			}
		}

		// Use this for initialization
		void Start()
		{
			UpdateDifficultyToggles();

			if (Utility.EntityManagers.Instance != null &&
				Utility.EntityManagers.Instance.SceneLogic != null)
			{
				Utility.EntityManagers.Instance.SceneLogic.DisableMouseSteering();
			}

			if (RootLogic.GameOverScene.isLoaded)
			{
				SceneManager.UnloadSceneAsync(RootLogic.GameOverScene);
			}

			SceneManager.LoadSceneAsync(rollingDemoSceneName, LoadSceneMode.Additive);
		}

		protected override void doUpdate()
		{
		}

		[UsedImplicitly]
		public void QuitButtonHandler()
		{
			RootLogic.PlayButtonClickSound();
			Application.Quit();
		}

		[UsedImplicitly]
		public void loadScene(LoadSceneButton loadSceneButton)
		{
			// Only one scenario load can run at a time; sceneLoadRoutine is cleared inside the
			// coroutine.
			if (sceneLoadRoutine != null)
				return;
			// The intro is loaded unless skipIntro is set or no intro name is given. Example:
			// introSceneName "intro" and sceneName "mission" with skipIntro false load "intro".
			var sceneToLoad =
				loadSceneButton.skipIntro || string.IsNullOrEmpty(loadSceneButton.introSceneName) ?
					loadSceneButton.sceneName
					: loadSceneButton.introSceneName;

			RootLogic.Instance.ScenarioParams = loadSceneButton.scenarioParams;
			RootLogic.Instance.ScenarioSkipTutorial = loadSceneButton.skipTutorial;
			sceneLoadRoutine = StartCoroutine(doLoadScene(sceneToLoad));
		}

		private IEnumerator doLoadScene(string sceneName)
		{
			var loadOperation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
			// Activation is held back so the chosen scene only appears after the fade below has
			// finished.
			loadOperation.allowSceneActivation = false;
			
			RootLogic.PlayButtonClickSound();
			// Finds the demo scene's EntityManagers and adds a 0.3 s fade-to-black to its camera,
			// matching the wait that follows. First throws if no root object in the demo scene has
			// EntityManagers.
			SceneManager.GetSceneByName(rollingDemoSceneName).GetRootGameObjects()
				.Select(o => o.GetComponent<EntityManagers>()).First(v => v != null).starshipCameraControl.gameObject.
				AddComponent<CameraFadeToBlack>().transitionTimeSeconds = 0.3f;
			// This is a scaled-time wait, so it assumes timeScale is not 0 on the menu.
			yield return new WaitForSeconds(0.3f);
			SceneManager.UnloadSceneAsync(rollingDemoSceneName);
			sceneLoadRoutine = null;
			loadOperation.allowSceneActivation = true;
			// The welcome scene is unloaded last, after the new scene has been allowed to
			// activate.
			SceneManager.UnloadSceneAsync("welcome");

		}

		public void CheckNewVersionButtonHandler()
		{
			RootLogic.PlayButtonClickSound();
			Process.Start(new ProcessStartInfo(versionCheckUrl) { UseShellExecute = true });
		}

		public void OptionsHandler()
		{
			if (loadOptionsRoutine != null)
				return;
			
			RootLogic.PlayButtonClickSound();
			loadOptionsRoutine = StartCoroutine(doLoadOptions());
		}

		public void SetDifficulty(string difficulty)
		{
			// Calls are ignored until 0.5 s of fixed time has passed. If the string does not
			// parse, diff keeps its zero value, and that value is still stored.
			if (Time.fixedTime < 0.5) return;
			LORVEVEXDifficulty diff;
			Enum.TryParse(difficulty, out diff);
			MelvoVexSettings.Difficulty = diff;
		}

		private Coroutine loadOptionsRoutine;

		private IEnumerator doLoadOptions()
		{
			var op = SceneManager.LoadSceneAsync("options", LoadSceneMode.Additive);
			while (!op.isDone)
			{
				yield return new WaitForEndOfFrame();
			}

			// The options scene's root "Canvas" gets an opaque black background here. This runs
			// only after the scene load is done, because its root objects are not available before
			// that.
			SceneManager.GetSceneByName("options").GetRootGameObjects()
				.First(go => go.name == "Canvas")
				.transform.Find("Background").GetComponent<Image>().color =
				new Color(0, 0, 0, 1);
			loadOptionsRoutine = null;
		}

		private void UpdateDifficultyToggles()
		{
			// Any difficulty other than EASY or NORMAL selects the hard toggle.
			Toggle mySelection =
				MelvoVexSettings.Difficulty == LORVEVEXDifficulty.EASY ? easyDifficultyOption :
				MelvoVexSettings.Difficulty == LORVEVEXDifficulty.NORMAL ? normalDifficultyOption :
				hardDifficultyOption;

			new[]
			{
				easyDifficultyOption, normalDifficultyOption, hardDifficultyOption
			}.ForEach(o =>
			{
				// All three toggles are cleared first, so only the stored difficulty ends up on.
				o.isOn = false;
			});
			mySelection.isOn = true;
		}
	}
}
