// The menu scenes: the welcome menu, the rolling demo that plays behind it, options, each scenario's loading scene
// and game over (the welcome menu, options and game over each with its event system).
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.Menu;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host {
	public static partial class Scenes {
		/// <summary>
		/// A bare Canvas object that the welcome, options, loading and game over scenes each start
		/// from, putting their controls under it.
		/// </summary>
		private static GameObject MenuCanvas() {
			var canvas = Ui("Canvas");
			canvas.AddComponent<Canvas>();
			return canvas;
		}

		[Scene("welcome")]
		private static void Welcome() {
			// The logic is made first because every toggle and button below is wired to it or
			// hands it a value.
			var logic = Go("Welcome Logic").AddComponent<WelcomeScreenLogic>();
			var ui = MenuCanvas().transform;
			Text("Title", ui, "LORVEVEX");
			var difficulty = new[] { "Easy", "Normal", "Hard" };
			var toggles = new Toggle[3];
			// Each toggle starts unchecked and calls SetDifficulty with its label in capitals, so
			// "Normal" passes "NORMAL"; the array keeps the toggles in Easy, Normal, Hard order
			// for the three fields set below.
			for (int i = 0; i < 3; i++) {
				toggles[i] = Toggle(difficulty[i], ui, false);
				EngineHost.Wire(toggles[i].onValueChanged, logic, "SetDifficulty", difficulty[i].ToUpperInvariant());
			}
			// The game's own address for "Check for a new version" is not in the repository: a placeholder stands for it.
			logic.Set(new { versionCheckUrl = "https://example.com/lorvevex/latest-version", easyDifficultyOption = toggles[0], normalDifficultyOption = toggles[1], hardDifficultyOption = toggles[2] });
			// Skip Tutorial starts checked and writes the logic's Td1SkipTutorial property through
			// its setter.
			Toggle("Skip Tutorial", ui, true, logic, "set_Td1SkipTutorial");
			// Appending " loading" to each scene name gives the loading scene the button opens,
			// such as "tech demo 2" giving "tech demo 2 loading". These are the six names that
			// Loading is registered under.
			foreach (var (label, scene) in new[] { ("Sandbox", "sandbox"), ("Tech Demo 1", "tech demo 1"), ("Tech Demo 2", "tech demo 2"),
					("Tech Demo 3", "tech demo 3"), ("Command Demo", "command demo"), ("Galaxy", "galaxy") }) {
				var button = Button(label, ui);
				var load = button.gameObject.Add<LoadSceneButton>(new { sceneName = scene + " loading" });
				// The click passes the button's own LoadSceneButton to loadScene, so the logic
				// learns which scene it targets.
				EngineHost.Wire(button.onClick, logic, "loadScene", load);
				// Only Tech Demo 3 gets an intro scene and a Skip Intro toggle. That toggle writes
				// skipIntro on that button's LoadSceneButton, not on the welcome logic.
				if (scene != "tech demo 3") continue;
				load.introSceneName = "tech demo 3 intro";
				Toggle("Skip Intro", ui, false, load, "set_skipIntro");
			}
			Button("Options", ui, logic, "OptionsHandler");
			Button("Check for a new version", ui, logic, "CheckNewVersionButtonHandler");
			Button("Quit", ui, logic, "QuitButtonHandler");
			var joysticks = Ui("Joystick Detection", ui);
			joysticks.Add<JoystickDetectionString>(new {
				detectedText = Text("Joystick Found", joysticks.transform),
				notDetectedText = Text("No Joystick", joysticks.transform, "No joystick found"),
				notDetectedLinuxText = Text("No Joystick Linux", joysticks.transform, "No joystick found (on Linux, check that the device can be read)"),
			});
			// The first Button under the canvas, in hierarchy order, becomes the first selected;
			// the title and toggles are not Buttons.
			EventSystem(ui.GetComponentInChildren<Button>());
		}

		/// <summary>The demo behind the menu: a camera orbiting the rig, which the welcome menu fades to black.</summary>
		[Scene("warp rolling demo")]
		private static void WarpRollingDemo() {
			var rig = Go("Camera Rig");
			// The demo's camera follows no player ship: the rig's control stays off and its camera orbits.
			var control = rig.AddComponent<StarshipCameraControl>();
			control.enabled = false;
			var camera = Go("Main Camera", rig.transform, new Vector3(40, 5, 0));
			camera.AddComponent<Camera>();
			// The camera's start offset of 40 along x equals the orbit radius, so it begins on its
			// circle.
			camera.Add<OrbitingCamera>(new { radius = 40f, isStarted = true });
			RollingDemoStarfield(camera);
			// The managers still take the disabled control as the scene's camera control.
			Go("Entity Managers").Add<EntityManagers>(new { starshipCameraControl = control });
		}

		[Scene("options")]
		private static void Options() {
			var logic = Go("Options Logic").AddComponent<OptionsLogic>();
			var ui = MenuCanvas().transform;
			// The panel is black at three-quarters opacity.
			Image("Background", ui).color = new Color(0, 0, 0, 0.75f);
			// The input controls go under a Layout object inside Input Settings, not directly on
			// that panel.
			var input = Ui("Layout", Ui("Input Settings", ui).transform).transform;
			var mouse = Ui("mouse sensitivity", input).transform;
			Text("Label", mouse, "Mouse sensitivity");
			// The slider starts at 1 within 0.1 to 3 and writes mouseSensitivity through its
			// setter; the joystick slider below uses the same range.
			Slider("Sensitivity Slider", mouse, 1, logic, "set_mouseSensitivity", 0.1f, 3f);
			Toggle("JS Invert Pitch Toggle", input, false, logic, "set_IsInvertJoystickPitch");
			var joystick = Ui("JS sensitivity", input).transform;
			Text("Label", joystick, "Joystick sensitivity");
			Slider("Sensitivity Slider", joystick, 1, logic, "set_joystickSensitivity", 0.1f, 3f);
			// Unlike the pitch inversion above, camera pitch inversion starts on.
			Toggle("JS Invert Camera Pitch Toggle", input, true, logic, "set_IsInvertJoystickCameraPitch");
			Toggle("JS Throttle Forward Only Toggle", input, false, logic, "set_IsJoystickThrottleForwardOnly");
			var game = Ui("Game Settings", ui).transform;
			Toggle("Enable Contextual Help Toggle", game, true, logic, "set_IsContextualHelpEnabled");
			Button("Reset Contextual Help", game, logic, "ResetContextualHelpButtonHandler");
			Text("Contextual Help Reset Text", game, "Contextual help has been reset");
			Button("Controls", ui, logic, "ToggleControlsPanel");
			Button("Back", ui, logic, "BackButtonHandler");
			Button("Restart", ui, logic, "RestartButtonHandler");
			Button("Quit", ui, logic, "QuitButtonHandler");
			EventSystem(ui.GetComponentInChildren<Button>());
		}

		/// <summary>
		/// A single builder serves all six loading scenes, so each one gets the same text, progress
		/// bar and LoadingScreenLogic.
		/// </summary>
		[Scene("sandbox loading"), Scene("tech demo 1 loading"), Scene("tech demo 2 loading"), Scene("tech demo 3 loading"),
		 Scene("command demo loading"), Scene("galaxy loading")]
		private static void Loading() {
			var ui = MenuCanvas().transform;
			var text = Text("Loading Text", ui, "Loading...");
			var bar = Image("Progress Bar", ui);
			Go("Loading Logic").Add<LoadingScreenLogic>(new { loadingText = text, loadingProgressImage = bar });
		}

		/// <summary>"game over": the mission that ends sets GameOverData.Fields and GameOverLogic.GameScene.</summary>
		[Scene("game over")]
		private static void GameOver() {
			var ui = MenuCanvas().transform;
			Text("Title", ui, "Game over");
			var scores = Ui("Scores", ui).transform;
			// The AudioSource and GameOverData share this object with GameOverLogic, and the
			// logic's gameOverData field is that same GameOverData.
			var go = Go("Game Over Logic");
			go.AddComponent<AudioSource>();
			var logic = go.Add<GameOverLogic>(new {
				scoreTextPrefab = Prefabs.Get("Score Text", root => root.AddComponent<Text>()),
				scoreTextContainer = scores, gameOverData = go.AddComponent<GameOverData>(),
			});
			// The three buttons call handlers on the GameOverLogic made just above.
			Button("Try Again", ui, logic, "TryAgainButtonHandler");
			Button("Back To Menu", ui, logic, "BackToMenuButtonHandler");
			Button("Quit", ui, logic, "QuitButtonHandler");
			EventSystem(ui.GetComponentInChildren<Button>());
		}
	}
}
