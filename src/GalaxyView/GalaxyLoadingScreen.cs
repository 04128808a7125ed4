/*
 * Each frame, fills the progress bar image with the progress of the assigned scene-loading
 * operation, or empties it while none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.GalaxyView {
    public class GalaxyLoadingScreen
        : MonoBehaviour {
        [SerializeField] private Image progressBarImage;
        private AsyncOperation sceneLoading;

        public AsyncOperation SceneLoading {
            get => sceneLoading;
            set => sceneLoading = value;
        }

        private void Update() {
            progressBarImage.fillAmount = 0f;
            if (sceneLoading == null) return;
            progressBarImage.fillAmount = sceneLoading.progress;
        }
    }
}
