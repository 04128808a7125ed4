/*
 * Forwards Update to the subclass's doUpdate and adds a frame recorder in LateUpdate. A debug
 * action toggles recording. On the first recorded frame it creates a timestamped directory, and
 * after that every frame writes a numbered PNG. Turning recording off clears the path and counter,
 * so the next session starts a new directory at frame 0.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LORVEVEX.Common {
    public abstract class BaseSceneLogic : MonoBehaviour  {

        private bool isRecordingFrames;
        private String frameRecordPath;
        private ulong frameRecordSequence;
        
        // Update is called once per frame
        void Update () {
            doUpdate();
        }

        void LateUpdate() {
            if (RootLogic.Player.GetButtonDown(ATWI.Action.RecordFrames)) {
                isRecordingFrames = !isRecordingFrames;
                if (!isRecordingFrames) {
                    frameRecordPath = null;
                    frameRecordSequence = 0;
                }
                Debug.Log(string.Format("Recording: {0}", isRecordingFrames));            
            }
            if (!isRecordingFrames) return;
            if (frameRecordPath == null) {
                DateTime time = DateTime.Now;              // Use current time
                // Fields are not zero-padded, e.g. hour 9, minute 5, second 7 give the suffix
                // "-957".
                frameRecordPath = string.Format("/media/dysk/{0}{1}{2}-{3}{4}{5}", time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
                Directory.CreateDirectory(frameRecordPath);
            }
            // Files are named 0.png, 1.png, 2.png and so on, with no padding.
            ScreenCapture.CaptureScreenshot(string.Format("{0}/{1}.png", frameRecordPath, frameRecordSequence));
            frameRecordSequence += 1;
        }

        protected abstract void doUpdate();

        public void playButtonClickSound() {
            RootLogic.PlayButtonClickSound();
        }        
    }
}
