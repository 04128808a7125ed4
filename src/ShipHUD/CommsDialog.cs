/*
 * Queues comms messages and plays them one at a time in a HUD dialog that shows text, a source
 * label, a picture and an audio clip. Enqueuing shows the dialog. A coroutine polls every 0.1 s,
 * dequeues the next message when none is current, fills the widgets and starts the clip. While the
 * clip plays, the text is scrolled in step with playback. When it stops, the dialog waits 2 s,
 * hides and clears the current message. The dialog hides whenever there is no player ship or the
 * queue is empty.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using LORVEVEX.ShipHUD.Utility;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD
{
    public class CommsDialog : ShowHideable
    {
        [SerializeField] private Text messageText;
        [SerializeField] private Text sourceText;
        [SerializeField] private Image image;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private ScrollRect scrollRect;

        /// <summary>
        /// First in, first out: messages play in the order they were enqueued, across both enqueue
        /// methods.
        /// </summary>
        private readonly Queue<CommsMessage> messages = new Queue<CommsMessage>();

        /// <summary>
        /// Null means nothing is playing, so the loop is free to dequeue the next message.
        /// </summary>
        private CommsMessage currentMessage;

        public static CommsDialog Instance { get; private set; }

        public bool IsShown => isShown;

        private void Start()
        {
            Instance = this;
            // The loop runs for the life of this component and drives every display change after
            // enqueueing.
            StartCoroutine(UpdateLoop());
        }

        public void EnqueueMessage(CommsMessage msg)
        {
            messages.Enqueue(msg);
            Show();
        }

        public void EnqueueMessages(IEnumerable<CommsMessage> messagesToEnqueue)
        {
            bool shown = false;
            foreach (var msg in messagesToEnqueue)
            {
                messages.Enqueue(msg);
                shown = true;
            }

            // An empty sequence leaves the dialog's visibility untouched.
            if (shown)
            {
                Show();
            }
        }

        IEnumerator UpdateLoop()
        {
            while (true)
            {
                yield return new WaitForSeconds(.1f);

                // With no player ship the dialog hides, and the queue and current message are kept
                // for later.
                if (!EntityManagers.Instance.PlayerShipPresent)
                {
                    Hide();
                    continue;
                }

                if (currentMessage != null)
                {
                    if (audioSource.isPlaying)
                    {
                        // Scroll text from top to bottom automatically.
                        var scrollStart = Mathf.Max(audioSource.time - 3f, 0f);
                        // Scrolling waits 3 s into the clip and ends 3 s early, so both ends stay
                        // readable. For a 20 s clip at 10 s in: (10 - 3) / (20 - 6) = 0.5. Clips
                        // of 6 s or less scroll across the whole clip instead.
                        var scrollLength = currentMessage.AudioClip.length - 6f;
                        var percentageDone = scrollLength > 0f
                            ? Mathf.Min(1f, scrollStart / scrollLength)
                            : Mathf.Min(1f, audioSource.time / currentMessage.AudioClip.length);
                        // A percentage of 0 puts the view at the top (y = 1) and 1 puts it at the
                        // bottom (y = 0).
                        scrollRect.normalizedPosition = Vector2.up * (1f - percentageDone);
                    }
                    else
                    {
                        // The message counts as finished only after this pause, so the next one
                        // starts at least 2 s after a clip ends.
                        yield return new WaitForSeconds(2f);
                        Hide();
                        currentMessage = null;
                        continue;
                    }
                }

                if (currentMessage == null)
                {
                    if (!messages.Any())
                    {
                        Hide();
                        continue;
                    }

                    currentMessage = messages.Dequeue();
                    messageText.text = currentMessage.Text;
                    // Recomputes the text height at once, so the scroll view's content size
                    // matches the new text before scrolling starts.
                    messageText.GetComponent<ContentSizeFitter>().SetLayoutVertical();
                    sourceText.text = currentMessage.Source;
                    image.sprite = currentMessage.Sprite;
                    audioSource.clip = currentMessage.AudioClip;

                    Show();
                    // The clip starts right after the dialog shows, and the playing check on the
                    // next tick depends on this call.
                    audioSource.Play();
                }
            }
        }
    }
}
