/*
 * Stores the explorer conversations as inspector data, keyed by message id. It also offers an
 * inspector toggle that logs every conversation, from all holders in the scene, in which any line
 * is spoken by an object named like this holder's object.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipHUD;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific.CommandDemo
{
/// <summary>
/// List of conversations in reaction to commands given to explorer ship AI.
/// </summary>
public class CommandDemoExplorerCommsMessageHolder : BaseCommsMessageHolder<CommandDemoExplorerCommsMessage>
{
    [SerializeField]
    public bool doDumpMessages;

    void Update()
    {
        if (!doDumpMessages)
            return;
        // The flag is reset before the dump is built, so each tick of the toggle logs exactly
        // once.
        doDumpMessages = false;
        var all = "";
        // Conversations are searched in every holder in the scene, not just this one, and filtered
        // by this holder's GameObject name as the speaker.
        foreach (var holder in FindObjectsOfType<CommandDemoExplorerCommsMessageHolder>())
        foreach (var message in holder.messages.Where(c => c.messages.Any(m => m.Source == name)))
        {
            all += string.Format("Conversation: {0}\n\n", message.id);
            foreach (var subMessage in message.messages)
                all += subMessage.Source + ": " + subMessage.Text + "\n\n";
            all += "End of conversation\n\n\n\n";
        }
        Debug.Log(all);
    }
}

[System.Serializable]
public class CommandDemoExplorerCommsMessage
{
    /// <summary>
    /// Lookup key used by the explorer AI when it sends a message.
    /// </summary>
    public CommandDemoExplorerCommsMessageId id;
    public List<CommsMessage> messages;
    /// <summary>
    /// Chooses how lines from unavailable speakers are dropped when the conversation is sent.
    /// </summary>
    public ConverationType converationType;
}
}
