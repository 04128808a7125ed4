/*
 * Runs the options modal. While open it freezes game time and sits on RootLogic's modal stack. On
 * Awake it copies the stored values from MelvoVexSettings into its sliders and toggles. Its
 * properties pass straight through to MelvoVexSettings, so controls bound to them change settings
 * immediately. Back or dismiss unloads the options scene, and OnDestroy restores the time scale
 * and leaves the modal stack. It can also restart or quit the scenario, reset contextual tips and
 * toggle the controls panel.
 */
using System.Collections;
using System.Linq;
using LORVEVEX.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityExtensions;

namespace LORVEVEX.Menu
{
	public class OptionsLogic : BaseSceneLogic, ModalDialogScript
	{
		/// <summary>
		/// Saved in Awake and restored in OnDestroy. If time was already 0 when options opened, it
		/// stays 0 after closing.
		/// </summary>
		float originalTimeScale;

		public bool IsInvertJoystickPitch
		{
			get { return MelvoVexSettings.IsInvertJoystickPitch; }
			set { MelvoVexSettings.IsInvertJoystickPitch = value; }
		}
		
		public bool IsInvertJoystickCameraPitch
		{
			get { return MelvoVexSettings.IsInvertJoystickCameraPitch; }
			set { MelvoVexSettings.IsInvertJoystickCameraPitch = value; }
		}

		public bool IsJoystickThrottleForwardOnly
		{
			get { return MelvoVexSettings.IsJoystickThrottleForwardOnly; }
			set { MelvoVexSettings.IsJoystickThrottleForwardOnly = value; }
		}
		public float mouseSensitivity
		{
			get { return MelvoVexSettings.mouseSensitivity;}
			set { MelvoVexSettings.mouseSensitivity = value; }
		}
		public float joystickSensitivity
		{
			get { return MelvoVexSettings.JoystickSensitivity; }
			set { MelvoVexSettings.JoystickSensitivity = value; }
		}

		public bool IsContextualHelpEnabled
		{
			get { return MelvoVexSettings.IsContextualHelpEnabled; }
			set { MelvoVexSettings.IsContextualHelpEnabled = value; }
		}

		private GameObject contextualHelpResetText;

		// Use this for initialization
		void Start()
		{
			// GameObject.Find only returns active objects, so the text must still be active at
			// this point; it is hidden right after being found.
			contextualHelpResetText = GameObject.Find("Contextual Help Reset Text");
			contextualHelpResetText.SetActive(false);

			// Start runs after Awake, so time is already frozen when the modal is registered.
			RootLogic.AddModalToStack(this);
		}

		void Awake()
		{
			// These assignments write each setting back to itself through the passthrough
			// properties and change no values.
			mouseSensitivity = MelvoVexSettings.mouseSensitivity;
			joystickSensitivity = MelvoVexSettings.JoystickSensitivity;
			IsInvertJoystickPitch = MelvoVexSettings.IsInvertJoystickPitch;
			IsInvertJoystickCameraPitch = MelvoVexSettings.IsInvertJoystickCameraPitch;
			IsJoystickThrottleForwardOnly = MelvoVexSettings.IsJoystickThrottleForwardOnly;
			IsContextualHelpEnabled = MelvoVexSettings.IsContextualHelpEnabled;
			
			// These are hierarchy paths in the options scene. Renaming or moving any of these
			// objects makes Find return null, and the GetComponent call then throws.
			GameObject.Find("Input Settings/Layout/mouse sensitivity/Sensitivity Slider")
				.GetComponent<Slider>().value = mouseSensitivity;
			GameObject.Find("Input Settings/Layout/JS Invert Pitch Toggle")
				.GetComponent<Toggle>().isOn = IsInvertJoystickPitch;
			GameObject.Find("Input Settings/Layout/JS sensitivity/Sensitivity Slider")
				.GetComponent<Slider>().value = joystickSensitivity;
			GameObject.Find("Input Settings/Layout/JS Invert Camera Pitch Toggle")
				.GetComponent<Toggle>().isOn = IsInvertJoystickCameraPitch;
			GameObject.Find("Input Settings/Layout/JS Throttle Forward Only Toggle")
				.GetComponent<Toggle>().isOn = IsJoystickThrottleForwardOnly;

			// transform.Find searches only the children of "Game Settings", and unlike
			// GameObject.Find it also returns inactive children.
			GameObject.Find("Game Settings").transform.Find("Enable Contextual Help Toggle")
				.GetComponent<Toggle>().isOn = IsContextualHelpEnabled;

			this.originalTimeScale = Time.timeScale;
			// Freezing time pauses scaled-time gameplay while the menu is open. That is why the
			// coroutine below waits in real time.
			Time.timeScale = 0;
		}

		void OnDestroy()
		{
			Time.timeScale = originalTimeScale;
			RootLogic.RemoveModalFromStack(this);
		}

		protected override void doUpdate()
		{
		}

		public void BackButtonHandler()
		{
			RootLogic.PlayButtonClickSound();
			SceneManager.UnloadSceneAsync(RootLogic.OptionsSceneName);
		}

		public void QuitButtonHandler()
		{
			RootLogic.Instance.QuitCurrentScenario();
		}

		public void RestartButtonHandler()
		{
			// Takes the first root object in the active scene that carries a BaseGameSceneLogic.
			// First throws if no root object has one.
			var allScriptsInScene = SceneManager.GetActiveScene().GetRootGameObjects()
				.Select(go => go.GetComponent<BaseGameSceneLogic>());
			var ourScript = allScriptsInScene.First(logic => logic != null);

			ourScript.RestartScenario();
		}

		public void ResetContextualHelpButtonHandler()
		{
			RootLogic.PlayButtonClickSound();
			MelvoVexSettings.ResetContextualTips();
			contextualHelpResetText.SetActive(true);
			StartCoroutine(HideContextualHelpResetText());
		}

		private IEnumerator HideContextualHelpResetText()
		{
			// Real time is used because timeScale is 0 while options are open, so a scaled
			// WaitForSeconds would never finish.
			yield return new WaitForSecondsRealtime(10);
			contextualHelpResetText.SetActive(false);
		}

		public void DismissModal()
		{
			// Dismissing the modal from the stack behaves exactly like pressing Back.
			BackButtonHandler();
		}

		[UsedImplicitly]
		public void ToggleControlsPanel()
		{
			RootLogic.Instance.ControlMapper.Toggle();
		}

		public string ModalDebugName { get { return "Options"; } }
	}
}
