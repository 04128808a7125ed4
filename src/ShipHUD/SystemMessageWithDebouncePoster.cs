/*
 * Gives implementing components a default way to post HUD system messages with a cooldown. Posting
 * is ignored during the first second of play and for any object other than the player ship. Unless
 * skipDebounce is set, a message that arrives within the cooldown is dropped. Each message that is
 * posted pushes the next allowed time forward by SystemMessageDebounceTime.
 */
using LORVEVEX.ShipHUD.SystemMessages;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD
{
    public interface SystemMessageWithDebouncePoster
    {
        float SystemMessageDebounceTime { get; }
        float CurrentSystemMessageDebounceTime { get; set; }
        GameObject gameObject { get; }

        public void PostSystemMessage(string messageText, bool skipDebounce = false)
        {
            this.DefaultPostSystemMessage(this, messageText, skipDebounce);
        }

        protected void DefaultPostSystemMessage(SystemMessageWithDebouncePoster poster, string messageText,
            bool skipDebounce = false)
        {
            if(Time.time < 1 || EntityManagers.Instance.PlayerShip != poster.gameObject)
            {
                return;
            }
            
            if (!skipDebounce && Time.time < poster.CurrentSystemMessageDebounceTime)
            {
                return;
            }

            SystemMessageContainer.NewMessage(messageText);
            // For example, a message posted at 10 s with a debounce time of 2 s blocks further
            // messages until 12 s.
            poster.CurrentSystemMessageDebounceTime = Time.time + poster.SystemMessageDebounceTime;
        }
    }
}
