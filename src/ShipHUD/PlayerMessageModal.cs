/*
 * Shows a modal message dialog that pauses the game while it is open. On Start it saves the
 * current time scale, sets it to zero and registers itself on the modal stack. displayMessage
 * fills the title, the body and an optional button label from a Message value. Pressing the
 * fire-guns action, or calling DismissModal, plays a click, removes the dialog from the stack,
 * clears the EntityManagers reference and destroys the object. OnDestroy then restores the saved
 * time scale.
 */
using System;
using LORVEVEX.Common;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD
{
    public class PlayerMessageModal : MonoBehaviour, ModalDialogScript
    {
        public Text titleText;
        public Text messageText;
        public Text okayButtonText;
        private float initialTimeScale;

        [Serializable]
        public struct Message
        {
            public readonly string titleText;
            public readonly string messageText;
            public readonly string okayButtonText;

            public Message(string titleText, string messageText, string okayButtonText)
            {
                this.titleText = titleText;
                this.messageText = messageText;
                this.okayButtonText = okayButtonText;
            }

            public Message(string titleText, string messageText) : this(titleText, messageText, null)
            {
            }
        }

        private void Start()
        {
            initialTimeScale = Time.timeScale;
            Time.timeScale = 0;

            RootLogic.AddModalToStack(this);
        }

        private void OnDestroy()
        {
            Time.timeScale = initialTimeScale;
        }

        private void Update()
        {
            if (RootLogic.Player.GetButtonDown(ATWI.Action.FireGuns))
            {
                DismissModal();
            }
        }

        public void displayMessage(Message message)
        {
            titleText.text = message.titleText;
            messageText.text = message.messageText;
            // A null label, which is what the two-argument Message constructor produces, leaves
            // whatever text the button already shows.
            if (message.okayButtonText != null)
            {
                okayButtonText.text = message.okayButtonText;
            }
        }

        //ModalDialogScript
        public void DismissModal()
        {
            RootLogic.PlayButtonClickSound();
            RootLogic.RemoveModalFromStack(this);

            EntityManagers.Instance.PlayerMessageModal = null;
            Destroy(gameObject);
        }

        public string ModalDebugName => "Player message modal (" + titleText + ")";
    }
}
