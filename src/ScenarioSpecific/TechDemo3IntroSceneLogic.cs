/*
 * Plays the tech demo 3 intro: it shows a title toast, then after 18 seconds, or earlier if Cancel
 * is pressed, it fades out, sets the skip-intro preference, and swaps the intro scene for the
 * loading scene.
 */
using LORVEVEX.Common;
using LORVEVEX.ShipHUD;
using LORVEVEX.Utility;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LORVEVEX.ScenarioSpecific
{
    public class TechDemo3IntroSceneLogic : BaseSceneLogic
    {
        public Controllers.StarshipCameraControl starshipCameraControl;
        public Canvas canvas;
        bool endingRequestedSooner = false;

        void Start()
        {
            ToastMessage.Show("Tech Demo 3", smallMessage: "Starship battle", targetCanvas: canvas);
            StartCoroutine(cutscene());
        }

        protected override void doUpdate()
        {
            // The flag stops the timed ending from running a second time. Pressing the button
            // again, or after the timed ending started, does nothing.
            if (!endingRequestedSooner && RootLogic.Player.GetButtonDown(ATWI.Action.Cancel))
            {
                endingRequestedSooner = true;
                StartCoroutine(ending());
            }
            ToastMessage.ProcessQueue();
        }

        IEnumerator cutscene()
        {
            // The shared flag means only one of the timer and the Cancel button ever starts the
            // ending.
            yield return new WaitForSeconds(18f);

            if (!endingRequestedSooner)
            {
                endingRequestedSooner = true;
                StartCoroutine(ending());
            }
        }

        IEnumerator ending()
        {
            // The preference is written before the fade, so it is set even if the scene swap
            // follows a moment later.
            PlayerPrefs.SetInt("techDemo3SkipIntro", 1);
            starshipCameraControl.gameObject.AddComponent<CameraFadeToBlack>().transitionTimeSeconds = 0.7f;
            yield return new WaitForSeconds(0.7f);

            // The loading scene is requested before the intro unloads, and both calls run
            // asynchronously.
            SceneManager.LoadSceneAsync("tech demo 3 loading", LoadSceneMode.Additive);
            SceneManager.UnloadSceneAsync("tech demo 3 intro");
        }
    }
}
