/*
 * Runs a single contextual help tip on the ship HUD. Start launches the SlowUpdate coroutine,
 * which polls every few realtime seconds and shows the tip once help is enabled, no modal is open,
 * the shared tip slot is free and the subclass AppearCondition holds. FastUpdate then watches the
 * shown tip every frame until it may hide. Close hides it and either retires it for good or hands
 * control back to SlowUpdate. Subclasses supply the appear, disappear and no-longer-needed checks.
 * They can also override AbortCondition and CanMarkAsRead.
 */
using System;
using System.Collections;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp
{
    public abstract class ContextualTip : MonoBehaviour
    {
        /// <summary>
        /// Minimum total on-screen seconds before the tip may hide on its own, counted by
        /// FastUpdate in scaled frame time.
        /// </summary>
        [SerializeField] private float secondsBeforeHide;
        /// <summary>
        /// Tip names that must all be marked seen before this tip may appear. An empty array means
        /// there is no dependency.
        /// </summary>
        [SerializeField] private string[] dependsOnTips = new string[0];
        /// <summary>
        /// Extra tip names that MarkAsReadAndDie marks as seen together with this one.
        /// </summary>
        [SerializeField] private string[] markOthersAsRead = new string[0];
        /// <summary>
        /// Input names passed to controlsOverlay when the tip shows. When the array is empty, an
        /// assigned overlay is deactivated instead.
        /// </summary>
        [SerializeField] private string[] inputsToShowInOverlay = new string[0];

        [SerializeField] private ControlsOverlay controlsOverlay;

        private float originalLocalX;

        /// <summary>
        /// Time.time taken one second after the tip shows. ContextualTipWithTimeout measures the
        /// tip's lifetime from it.
        /// </summary>
        protected float appearTime;
        /// <summary>
        /// Never reset between showings, so screen time from an aborted showing still counts toward
        /// secondsBeforeHide the next time.
        /// </summary>
        private float totalScreenTime;

        protected abstract bool AppearCondition();
        protected abstract bool DisappearCondition();
        protected abstract bool TipIsNoLongerNeededCondition();

        /// <summary>
        /// Raised right after the tip claims the shared display slot, before the one-second wait.
        /// </summary>
        protected event EventHandler RaiseShownEvent;

        void Start()
        {
            originalLocalX = transform.localPosition.x;
            StartCoroutine(SlowUpdate());
        }

        IEnumerator SlowUpdate()
        {
            yield return new WaitForSecondsRealtime(5); // in case scene start immediately

            while (true)
            {
                // The branch order matters: disabled help and open modals are checked first, then
                // retirement, and only then whether to show.
                if (!MelvoVexSettings.IsContextualHelpEnabled || RootLogic.IsAnyModalOpen)
                {
                    yield return new WaitForSecondsRealtime(10);
                }
                else if (MelvoVexSettings.SeenContextualTips.Contains(name))
                {
                    Destroy(gameObject); // shouldn't happen, but just in case
                    yield break;
                }
                else if (TipIsNoLongerNeededCondition())
                {
                    MarkAsReadAndDie();
                    yield break;
                }
                else if (EntityManagers.Instance.DisplayedContextualTip == null &&
                         !EntityManagers.Instance.SceneLogic.IsPausedForTutorial &&
                         DependenciesMet() &&
                         AppearCondition())
                {
                    if (inputsToShowInOverlay.Any())
                    {
                        controlsOverlay.Show(inputsToShowInOverlay);
                    }
                    else if (controlsOverlay != null) // any uninitialized ones that did not get disabled
                    {
                        controlsOverlay.gameObject.SetActive(false);
                    }

                    GetComponent<Animator>().Play("Shown");
                    EntityManagers.Instance.DisplayedContextualTip = this;
                    RaiseShownEvent?.Invoke(this, null);

                    // This is a realtime wait, so it runs on even while the time scale is zero.
                    // appearTime is only taken after it ends.
                    yield return new WaitForSecondsRealtime(1);
                    appearTime = Time.time;

                    // SlowUpdate ends here. FastUpdate and then Close take over, and Close
                    // restarts SlowUpdate if the tip is not retired.
                    StartCoroutine(FastUpdate());
                    yield break;
                }
                else
                {
                    yield return new WaitForSecondsRealtime(5);
                }
            }
        }    

        IEnumerator FastUpdate()
        {
            // In phase one, the loop waits for DisappearCondition. Disabled help, an open modal or
            // AbortCondition closes the tip without marking it read.
            while (!DisappearCondition())
            {
                if (!MelvoVexSettings.IsContextualHelpEnabled ||
                    RootLogic.IsAnyModalOpen ||
                    AbortCondition())
                {
                    StartCoroutine(Close(false));
                    yield break;
                }

                yield return new WaitForEndOfFrame();
                // Time.deltaTime is scaled time, so screen time does not grow while the time scale
                // is zero.
                totalScreenTime += Time.deltaTime;
            }

            // In phase two, with secondsBeforeHide 4 and DisappearCondition true after 1.5 s, the
            // tip stays up for about 2.5 s more.
            while (totalScreenTime < secondsBeforeHide) // the tip has to be on the screen for a certain amount of time
            {
                if (!MelvoVexSettings.IsContextualHelpEnabled ||
                    RootLogic.IsAnyModalOpen ||
                    AbortCondition())
                {
                    StartCoroutine(Close(false));
                    yield break;
                }

                yield return new WaitForEndOfFrame();
                totalScreenTime += Time.deltaTime;
            }

            StartCoroutine(Close());
        }

        bool DependenciesMet()
        {
            return dependsOnTips.Length == 0 || MelvoVexSettings.TipsHaveBeenSeen(dependsOnTips);
        }

        void OnDestroy()
        {
            StopAllCoroutines();
        }

        IEnumerator Close(bool tryToMarkAsRead = true)
        {
            GetComponent<Animator>().Play("Hidden");
            yield return new WaitForSecondsRealtime(1);

            // The slot is released only after the hide animation wait, so no other tip can start
            // showing during it.
            EntityManagers.Instance.DisplayedContextualTip = null;

            // A tip that is aborted, or whose CanMarkAsRead is false, is not retired, and polling
            // restarts so it can show again later.
            if (tryToMarkAsRead && CanMarkAsRead())
            {
                MarkAsReadAndDie();
            }
            else
            {
                StartCoroutine(SlowUpdate());
            }
        }        

        void MarkAsReadAndDie()
        {
            // The GameObject name is the persistence key, and SlowUpdate checks SeenContextualTips
            // against this same name.
            MelvoVexSettings.MarkContextualTipAsSeen(name);
            markOthersAsRead.ToList().ForEach(MelvoVexSettings.MarkContextualTipAsSeen);

            Destroy(gameObject);
        }

        protected virtual bool CanMarkAsRead()
        {
            return true;
        }

        protected virtual bool AbortCondition()
        {
            return false; // don't wait for any event to occur, disappear immediately after time T has passed
        }
    }
}
