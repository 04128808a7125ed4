/*
 * Data-only component placed on menu buttons. WelcomeScreenLogic.loadScene reads its scene names,
 * skip flags and scenario parameters to decide which scene to load and what to pass on to
 * RootLogic.
 */
using System.Collections.Generic;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.Menu
{
	public class LoadSceneButton : MonoBehaviour
	{
		public string sceneName;
		public string introSceneName;
		private bool skipIntroValue;
		/// <summary>
		/// When true, loadScene loads sceneName directly instead of introSceneName.
		/// </summary>
		public bool skipIntro
		{
			get { return skipIntroValue; }
			[UsedImplicitly] set { skipIntroValue = value; }
		}

		public bool skipTutorial;
		public bool SkipTutorial
		{
			get { return skipTutorial; }
			set { skipTutorial = value; }
		}

		/// <summary>
		/// Copied by reference into RootLogic.Instance.ScenarioParams when the button is used.
		/// </summary>
		public List<SerializableKeyValuePair<string, string>> scenarioParams;
	}
}
