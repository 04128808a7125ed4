/*
 * MonoBehaviour base holding a list of message entries; each entry groups a list of comms
 * messages.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific
{
    public abstract class BaseCommsMessageHolder<T> : MonoBehaviour
    {
        public List<T> messages;

        public abstract class BaseMessage
        {
            public List<ShipHUD.CommsMessage> messages;
        }
    }
}
