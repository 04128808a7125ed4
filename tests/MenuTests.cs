/*
 * Drives the game's menus from the welcome screen through script commands passed to Run, then
 * checks which scenes are loaded, the persisted settings, what the screen shows and that the
 * engine host recorded no exceptions. StartMission and EndMission carry a scenario from the menu
 * into its mission and from there into the game over scene, so later tests can start from those
 * states. Each test begins with Start, and two tests call Start a second time to see which choices
 * last into the next start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using LORVEVEX.Common;
using LORVEVEX.Map;
using LORVEVEX.Menu;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests {
	public class MenuTests : GameTest {
		/// <summary>
		/// A scene counts only while it is loaded; a scene that was unloaded or never loaded gives
		/// false.
		/// </summary>
		private static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;
		private static T Find<T>(string path) => Session.Find(path).GetComponent<T>();

		/// <summary>From the welcome menu through a scenario button and its loading scene into the mission.</summary>
		private void StartMission(string button) {
			// The first wait lets the welcome menu appear, and the click leads to the scenario's
			// loading scene. That scene waits for a key, so Submit is what enters the mission.
			Run("wait 1", $"click \"{button}\"", "wait 0.5", "press Submit", "wait 0.2");
		}

		[Fact]
		public void RootLoadsTheWelcomeMenuAndTheMapWithTheDemoPlayingBehind() {
			Start();
			Assert.Contains("[scene] loaded \"root\"", Log);
			Assert.NotNull(RootLogic.Instance);
			Assert.NotNull(RootLogic.Player);
			Run("wait 1");
			// The welcome menu, the map and the rolling demo are all loaded together, with the
			// demo running behind the menu.
			Assert.True(Loaded("welcome") && Loaded("map") && Loaded("warp rolling demo"));
			var map = SceneManager.GetSceneByName("map").GetRootGameObjects();
			Assert.NotNull(map[0].GetComponent<MapLogic>());
			Assert.False(MapLogic.IsMapEnabled());
			Assert.NotNull(EntityManagers.InstanceForScene("warp rolling demo").starshipCameraControl);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheChosenDifficultyIsKeptAndCheckedAtTheNextStart() {
			Start();
			Run("wait 1", "click Hard");
			Assert.Equal(LORVEVEXDifficulty.HARD, MelvoVexSettings.Difficulty);
			// The second Start checks that the difficulty chosen before it survives, both in the
			// setting and in which toggle is on.
			Start();
			Run("wait 1");
			Assert.Equal(LORVEVEXDifficulty.HARD, MelvoVexSettings.Difficulty);
			Assert.True(Find<Toggle>("Hard").isOn);
			Assert.False(Find<Toggle>("Easy").isOn || Find<Toggle>("Normal").isOn);
		}

		[Fact]
		public void AScenarioButtonGoesThroughItsLoadingSceneWhichWaitsForAKey() {
			Start();
			Run("wait 1", "click \"Skip Tutorial\"", "click \"Tech Demo 1\"", "wait 1");
			// The Skip Tutorial click leaves the setting false, so this scenario runs with its
			// tutorial.
			Assert.False(MelvoVexSettings.Td1SkipTutorial);
			Assert.True(Loaded("tech demo 1 loading"));
			// Only the loading scene stays: the menu and its demo are unloaded, and the mission is
			// not yet loaded.
			Assert.False(Loaded("welcome") || Loaded("warp rolling demo") || Loaded("tech demo 1"));
			Assert.Equal("Press any key to start", Find<Text>("Loading Text").text);
			Assert.Equal(1f, Find<Image>("Progress Bar").fillAmount);
			// After two more seconds the mission is still not loaded, so the loading scene does
			// not move on by itself.
			Run("wait 2");
			Assert.False(Loaded("tech demo 1"));
			Run("press Submit");
			Assert.True(Loaded("tech demo 1"));
			Assert.False(Loaded("tech demo 1 loading"));
			Assert.Equal("tech demo 1", SceneManager.GetActiveScene().name);
			Assert.Equal("tech demo 1", RootLogic.Instance.CurrentMissionName);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void OptionsFromTheMenuChangeAndKeepEachSetting() {
			Start();
			Run("wait 1", "click Options", "wait 0.2");
			Assert.True(Loaded("options"));
			// Opening options pauses time, and Back restores a time scale of 1 further down.
			Assert.Equal(0f, Time.timeScale);
			Run("click \"mouse sensitivity/Sensitivity Slider\" 2", "click \"JS sensitivity/Sensitivity Slider\" 0.5",
				"click \"JS Invert Pitch Toggle\"", "click \"JS Invert Camera Pitch Toggle\"",
				"click \"JS Throttle Forward Only Toggle\"", "click \"Enable Contextual Help Toggle\"");
			Assert.Equal((2f, 0.5f), (MelvoVexSettings.mouseSensitivity, MelvoVexSettings.JoystickSensitivity));
			Assert.True(MelvoVexSettings.IsInvertJoystickPitch && MelvoVexSettings.IsJoystickThrottleForwardOnly);
			Assert.False(MelvoVexSettings.IsInvertJoystickCameraPitch || MelvoVexSettings.IsContextualHelpEnabled);
			// Marks a tip as seen directly, so that the reset button has something to clear.
			MelvoVexSettings.MarkContextualTipAsSeen("map");
			Run("click \"Reset Contextual Help\"");
			Assert.False(MelvoVexSettings.TipsHaveBeenSeen(new[] { "map" }));
			Assert.Contains("Contextual help has been reset", Session.Screen());
			Run("click Controls");
			Assert.True(RootLogic.Instance.ControlMapper.isOpen);
			// The second Controls click closes the control mapper before Back closes the options.
			Run("click Controls", "click Back", "wait 0.2");
			Assert.False(Loaded("options"));
			Assert.Equal(1f, Time.timeScale);
			// Reopening options shows the values set above, so they were kept and not only shown.
			Run("click Options", "wait 0.2");
			Assert.Equal(2f, Find<Slider>("mouse sensitivity/Sensitivity Slider").value);
			Assert.False(Find<Toggle>("Enable Contextual Help Toggle").isOn);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void OptionsOverTheMenuSwitchTheMenusEventSystemOffAndSelectTheirFirstButtonUntilBack() {
			Start();
			Run("wait 1");
			// Looks up each scene's own root EventSystem. Single throws if a scene has none or
			// more than one.
			EventSystem Events(string scene) => SceneManager.GetSceneByName(scene).GetRootGameObjects().Single(o => o.name == "EventSystem").GetComponent<EventSystem>();
			var menu = Events("welcome");
			Assert.Equal("Sandbox", menu.currentSelectedGameObject.name);
			Run("click Options", "wait 0.2");
			// While options are open, the menu's EventSystem object is inactive, so only the
			// options' own selection reacts to input.
			Assert.False(menu.gameObject.activeSelf);
			Assert.Equal("Reset Contextual Help", Events("options").currentSelectedGameObject.name);
			Run("click Back", "wait 0.2");
			Assert.True(menu.gameObject.activeSelf);
			Assert.Equal("Sandbox", menu.currentSelectedGameObject.name);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void CancelInAMissionOpensOptionsWhoseRestartReloadsItAndQuitReturnsToTheMenu() {
			Start();
			StartMission("Command Demo");
			Run("press Cancel", "wait 0.2");
			Assert.True(Loaded("options"));
			Run("click Restart", "wait 0.2");
			// Restart unloads both the options and the mission and goes back to the mission's
			// loading scene, which again waits for a key.
			Assert.False(Loaded("options") || Loaded("command demo"));
			Assert.True(Loaded("command demo loading"));
			// Submit re-enters the mission, Cancel reopens options, and Quit returns to the menu
			// with the demo behind it.
			Run("press Submit", "press Cancel", "wait 0.2", "click Quit", "wait 0.5");
			Assert.False(Loaded("options") || Loaded("command demo"));
			Assert.True(Loaded("welcome") && Loaded("warp rolling demo"));
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>What a mission that ends does (TechDemo1GameLogic): it loads "game over" and hands it the score.</summary>
		private void EndMission(Dictionary<string, string> score) {
			var mission = SceneManager.GetActiveScene().name;
			// The handler is first declared as null so that the lambda can refer to itself and
			// unsubscribe. It then acts only on the next scene load, and later loads are left
			// unchanged.
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = null;
			loaded = (scene, mode) => {
				foreach (var root in scene.GetRootGameObjects()) {
					// Before the game over scene uses them, it receives the score and the name of
					// the mission to go back to.
					if (root.GetComponent<GameOverData>() is GameOverData data) data.Fields = score;
					if (root.GetComponent<GameOverLogic>() is GameOverLogic logic) logic.GameScene = mission;
				}
				SceneManager.sceneLoaded -= loaded;
			};
			SceneManager.sceneLoaded += loaded;
			// The scene is loaded additively, so root and the other scenes stay loaded beside it.
			SceneManager.LoadScene(RootLogic.GameOverSceneName, LoadSceneMode.Additive);
			Run("wait 0.2");
		}

		[Fact]
		public void GameOverListsTheScoreAndTryAgainReloadsTheMissionsLoadingScene() {
			Start();
			StartMission("Command Demo");
			EndMission(new Dictionary<string, string> { ["Kills"] = "3", ["Time"] = "2m 15s" });
			// Game over replaces the mission, so the mission scene is gone.
			Assert.False(Loaded("command demo"));
			var screen = Session.Screen();
			Assert.Contains("Kills: 3", screen);
			Assert.Contains("Time: 2m 15s", screen);
			Run("click \"Try Again\"", "wait 0.2");
			Assert.True(Loaded("command demo loading"));
			Assert.False(Loaded("game over"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void QuitEndsTheProgramAndCheckForANewVersionOpensTheScenesAddress() {
			Start();
			// The address is a file of this test's own that the shell runs, so no browser opens.
			var marker = Path.Combine(Path.GetTempPath(), "lorvevex-version-" + System.Guid.NewGuid());
			var script = marker + ".sh";
			File.WriteAllText(script, $"#!/bin/sh\ntouch '{marker}'\n");
			File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			try {
				Run("wait 1");
				Object.FindObjectOfType<WelcomeScreenLogic>().Set("versionCheckUrl", new System.Uri(script).AbsoluteUri);
				Run("click \"Check for a new version\"");
				// The shell runs the script on its own, so the test polls for the marker for up to
				// 100 × 50 ms, which is about five seconds.
				for (int i = 0; i < 100 && !File.Exists(marker); i++) System.Threading.Thread.Sleep(50);
				Assert.True(File.Exists(marker));
			} finally {
				// The script and the marker are removed even when the wait or the assertion fails.
				File.Delete(script);
				File.Delete(marker);
			}
			Run("click Quit");
			Assert.True(EngineHost.QuitRequested);
		}

		[Fact]
		public void AButtonPlaysItsIntroUnlessSkippedAndOnlyOneLoadRunsAtOnce() {
			Start();
			// The second button is clicked while Tech Demo 3 is still loading, and it starts
			// nothing. With the intro skipped, Tech Demo 3 goes straight to its loading scene.
			Run("wait 1", "click \"Skip Intro\"", "click \"Tech Demo 3\"", "click \"Tech Demo 1\"", "wait 1");
			Assert.True(Loaded("tech demo 3 loading"));
			Assert.False(Loaded("tech demo 3 intro") || Loaded("tech demo 1 loading"));
			// After a fresh Start and no Skip Intro click, the same button plays the intro and not
			// the loading scene.
			Start();
			Run("wait 1", "click \"Tech Demo 3\"", "wait 1");
			Assert.True(Loaded("tech demo 3 intro"));
			Assert.False(Loaded("tech demo 3 loading"));
		}

		[Fact]
		public void CancelOpensOptionsWhereNoEntityManagersAreAndClosesTheTopModal() {
			Start();
			StartMission("Command Demo");
			// With an empty score, the game over scene replaces the mission. This leaves a state
			// with no entity managers for Cancel to act in.
			EndMission(new Dictionary<string, string>());
			Run("press Cancel", "wait 0.2");
			Assert.True(Loaded("options"));
			// Cancel here closes only what is on top, so the options stay loaded after this round.
			Run("click Controls", "press Cancel", "wait 0.2");
			Assert.True(Loaded("options"));
			Run("click Controls", "press Cancel", "wait 0.2");
			Assert.False(Loaded("options"));
			// Back To Menu unloads game over and brings back the welcome menu.
			Run("click \"Back To Menu\"", "wait 0.2");
			Assert.True(Loaded("welcome"));
			Assert.False(Loaded("game over"));
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
