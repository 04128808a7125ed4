/*
 * Shows exactly one of three messages about connected joysticks: the names of the detected
 * devices, or, when none are found, a Linux-specific or a general not-detected message. All three
 * are hidden first so that only the chosen one stays visible.
 */
using System.Linq;
using LORVEVEX.Common;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.Menu
{
	public class JoystickDetectionString : MonoBehaviour
	{
		[SerializeField] private GameObject detectedText, notDetectedText, notDetectedLinuxText;
		// Use this for initialization
		void Start()
		{
			detectedText.SetActive(false);
			notDetectedText.SetActive(false);
			notDetectedLinuxText.SetActive(false);

			var controllers = RootLogic.Player.controllers.Joysticks.Select(c => c.name).ToArray();
			if (controllers.Length == 0)
			{
				if (Application.platform == RuntimePlatform.LinuxPlayer)
				{
					notDetectedLinuxText.SetActive(true);
				}
				else
				{
					notDetectedText.SetActive(true);
				}
			}
			else
			{
				// Example: names "A" and "B" give "Found devices: A, B". Aggregate needs at least
				// one element, and this branch is only reached when the array has one.
				detectedText.GetComponent<Text>().text = "Found device" +
					(controllers.Length > 1 ? "s" : "") + 
					": " + controllers.Aggregate((a, b) => a + ", " + b);
				detectedText.SetActive(true);
			}
		}
	}
}
