/*
 * Runs the game-over screen. Start shows the cursor, turns the map off, begins unloading the
 * finished game scene and writes one text line per GameOverData entry. Try Again waits until that
 * unload is done, then additively loads the scene named after the game scene plus " loading". The
 * other buttons quit the application or additively load the welcome scene.
 */
using System.Collections;
using LORVEVEX.Common;
using LORVEVEX.Map;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityExtensions;

namespace LORVEVEX.Menu
{
	public class GameOverLogic : BaseSceneLogic
	{
		[SerializeField] private Text scoreTextPrefab;

		[SerializeField] private Transform scoreTextContainer;
		[SerializeField] private GameOverData gameOverData;
		[SerializeField] private string gameScene;
		private AsyncOperation gameSceneUnloadOperation;
		private Coroutine tryAgainRoutine;
		public Image loadingProgressImage;

		public string GameScene { get { return gameScene; } set { gameScene = value; } }

		void Start()
		{
			Cursor.visible = true;
			MapLogic.SetMapEnabled(false);
			gameSceneUnloadOperation = SceneManager.UnloadSceneAsync(gameScene);
			// This scene becomes the active one once the game scene is gone; until then the game
			// scene's objects still find their own scene's managers.
			gameSceneUnloadOperation.completed += _ => SceneManager.SetActiveScene(RootLogic.GameOverScene);
			// gameOverData is optional; without it the screen shows no score lines.
			if (gameOverData != null)
			{
				foreach (var field in gameOverData.Fields)
				{
					var text = Instantiate(scoreTextPrefab, scoreTextContainer);
					// Each entry becomes one line such as "Score: 1200", in the dictionary's
					// enumeration order.
					text.text = field.Key + ": " + field.Value;
				}
			}
		}

		protected override void doUpdate()
		{
		}

		public void QuitButtonHandler()
		{
			GetComponent<AudioSource>().Play();
			Application.Quit();
		}

		public void TryAgainButtonHandler()
		{
			// Repeated clicks start only one coroutine. tryAgainRoutine is never reset here, so
			// Try Again acts once per instance of this screen.
			if (tryAgainRoutine != null) return;
			tryAgainRoutine = StartCoroutine(DoTryAgain());
		}

		private IEnumerator DoTryAgain()
		{
			RootLogic.PlayButtonClickSound();
			// Polls once per frame until the unload started in Start completes, so a new copy of
			// the game scene is never loaded while the old one is still being removed.
			while (!gameSceneUnloadOperation.isDone)
			{
				yield return new WaitForEndOfFrame();
			}

			// Example: gameScene "mission 1" loads "mission 1 loading", which LoadingScreenLogic
			// recognises by its " loading" suffix.
			SceneManager.LoadSceneAsync(gameScene + " loading",
				LoadSceneMode.Additive);
		}

		public void BackToMenuButtonHandler()
		{
			GetComponent<AudioSource>().Play();
			SceneManager.LoadSceneAsync("welcome", LoadSceneMode.Additive);
		}
	}
}
