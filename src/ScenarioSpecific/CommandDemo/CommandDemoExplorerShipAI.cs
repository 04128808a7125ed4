/*
 * Drives an explorer ship through a scripted mission. After arriveDelay, a coroutine wakes every
 * three seconds and moves a state machine forward: arrival, then each configured visit (inbound,
 * loiter, outbound), then departure home. A damage handler can switch the ship to retreat at any
 * time. Phases advance only when the ship has no current order and is not in distress, so a
 * finished order marks the end of a leg. Messages are looked up by id in a holder on the same
 * object and trimmed by which explorers can speak. They are queued to the comms dialog, and
 * sentMessages keeps the one-shot ones from repeating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.AI.Behaviors.Common;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific.CommandDemo
{
/// <summary>
/// Command Demo mission's explorer ship.
/// It flies to some SOIs, loiters there a bit, then goes back home.
/// May be interrupted to escape from danger.
/// Supports communications to player.
/// </summary>
public class CommandDemoExplorerShipAI : StarshipAI
{
    /// <summary>
    /// Used both as the minimum gap between under-attack messages and as the delay added to the
    /// loiter clock after each hit.
    /// </summary>
    const float UNDER_ATTACK_MESSAGES_COOLDOWN_SECONDS = 30f;
    
    [SerializeField]
    CommandDemoExplorerVisit[] visitsToPerform;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId arrivedMessage;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId asteroidAmbushedMessage;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId asteroidEmptyMessage;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId underAttackMessage;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId takenHeavyDamageMessage;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId destroyedMessage;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId retreatedMessage;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId departingMessage;
    
    [SerializeField]
    int arriveDelay;

    /// <summary>
    /// Stays at -1 until the first visit starts, so CurrentVisit is only valid after InitiateVisit.
    /// </summary>
    int currentVisitIndex = -1;
    VisitPhase visitPhase;
    MissionPhase missionPhase;
    MoveOrder moveToStartingPointOrder;
    Vector3 departDirection;
    bool readyToDepart;
    /// <summary>
    /// Marks the start of the loiter clock: visit message times and the visit duration are measured
    /// from it.
    /// </summary>
    float visitBeginTime = float.NaN;
    /// <summary>
    /// Holds the ids sent at most once: the loiter messages, heavy damage, departing and retreated.
    /// </summary>
    readonly List<CommandDemoExplorerCommsMessageId> sentMessages = new List<CommandDemoExplorerCommsMessageId>();
    /// <summary>
    /// Stays non-null while an under-attack cooldown runs; IsInDistress reads it.
    /// </summary>
    Coroutine underAttackMessageRoutine;

    static readonly Type[] EXPLORER_BEHAVIORS = new Type[]
    {
        typeof(MoveBehavior),
        typeof(IdleBehavior),
        typeof(EnterOrbitBehavior),
        typeof(EvadeBehavior),
        typeof(EscapeFromSunDamageBehavior),
    };
    
    CommandDemoExplorerVisit CurrentVisit => visitsToPerform[currentVisitIndex];
    /// <summary>
    /// Returns null after the last visit, which the outbound phase turns into DEPART.
    /// </summary>
    CommandDemoExplorerVisit NextVisit => currentVisitIndex < visitsToPerform.Length - 1 ? visitsToPerform[currentVisitIndex + 1] : null;
    /// <summary>
    /// Distress means any current attacker, an under-attack message sent within the last 30
    /// seconds, or a known pirate within 2000 units. It pauses this ship's mission and mutes it as
    /// a speaker in other explorers' conversations.
    /// </summary>
    public bool IsInDistress => Damage.Attackers.Any()
                                || underAttackMessageRoutine != null
                                || Sensor.KnownObjects.Any(ko => ko.Race == Race.PIRATES && transform.DistanceTo(ko.EffectivePosition) < 2000f);

    protected override IEnumerable<Type> AvailableBehaviors()
    {
        return EXPLORER_BEHAVIORS;
    }
    
    /// <summary>
    /// Everything waits for arriveDelay seconds. The home point is the position after that delay,
    /// and damage is handled only from then on.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForSeconds(arriveDelay);
        StartCoroutine(SlowLoop());
        moveToStartingPointOrder = new MoveOrder(this, transform.position);
        Damage.RaiseDamageTakenEvent += OnDamage;

        SendMessage(arrivedMessage);
    }

    void OnDestroy()
    {
        if (Damage != null)
            Damage.RaiseDamageTakenEvent -= OnDamage;
    }

    /// <summary>
    /// A null result is ignored. As an example, a hit that leaves 40% HP sends the heavy-damage
    /// message (once), clears all orders and enters RETREAT.
    /// </summary>
    void OnDamage(object sender, DamageResult result)
    {
        if (result == null)
            return;
        SendUnderAttackMessageWithCooldown();
        // Pushes the loiter clock 30 seconds into the future, so visit messages and the visit's
        // end are delayed after each hit.
        visitBeginTime = Time.time + UNDER_ATTACK_MESSAGES_COOLDOWN_SECONDS;
        // Fires on the first damage that leaves HP below full; sentMessages keeps it to one send.
        if (Damage.RelativeHpLeft < 1f && !sentMessages.Contains(takenHeavyDamageMessage))
        {
            SendMessage(takenHeavyDamageMessage);
            sentMessages.Add(takenHeavyDamageMessage);
        }

        if (Damage.RelativeHpLeft < 0.5 && missionPhase != MissionPhase.RETREAT)
        {
            // Clearing the orders leaves CurrentOrder null, which lets SlowLoop's retreat branch
            // run without waiting.
            ClearOrders();
            missionPhase = MissionPhase.RETREAT;
        }
    }

    IEnumerator SlowLoop()
    {
        while (true)
        {
            // A retreat with no order is handled at once, without waiting three seconds.
            // HandleDepartPhase queues the trip home, and the loop ends once the ship is near the
            // starting point.
            if (missionPhase == MissionPhase.RETREAT && CurrentOrder == null)
            {
                HandleDepartPhase();
                if (readyToDepart)
                    yield break;
                continue;
            }
            
            yield return new WaitForSeconds(3f);
            // An active order or distress postpones all phase handling until the next three-second
            // tick.
            if (CurrentOrder != null)
                continue;
            if (IsInDistress)
                continue;
            
            switch (missionPhase)
            {
                case MissionPhase.ARRIVE:
                    InitiateVisit(0);
                    break;
                case MissionPhase.VISIT_OBJECT:
                    switch (visitPhase)
                    {
                        case VisitPhase.INBOUND:
                            // Reached only after the travel order from InitiateVisit has finished,
                            // that is, on arrival.
                            HandleVisitInboundPhase();
                            break;
                        case VisitPhase.LOITER:
                            HandleVisitLoiterPhase();
                            break;
                        case VisitPhase.OUTBOUND:
                            HandleVisitOutboundPhase();
                            break;
                    }
                    break;
                case MissionPhase.RETREAT:
                case MissionPhase.DEPART:
                    HandleDepartPhase();
                    break;
            }
        }
    }

    /// <summary>
    /// An orbitable target gets an orbit order. Otherwise the ship moves straight toward the target
    /// and stops preferredWarpLandingDistance short of it. For example, a target 10000 units away
    /// with a landing distance of 1500 gives a point 8500 units along the line.
    /// </summary>
    void InitiateVisit(int index)
    {
        currentVisitIndex = index;
        var target = CurrentVisit.Target;
        if (target.canBeOrbited)
        {
            AddOrder(new EnterOrbitOrder(this, target.GetComponent<RadarTarget>()));
        }
        else
        {
            var distanceInKm = transform.DistanceTo(target) - target.preferredWarpLandingDistance;
            var destination = transform.position + transform.Towards(target) * distanceInKm;
            AddOrder(new MoveOrder(this, destination));
        }
        
        SendMessage(CurrentVisit.MessageBeforeVisit);
        visitPhase = VisitPhase.INBOUND;
        missionPhase = MissionPhase.VISIT_OBJECT;
    }

    /// <summary>
    /// Arrival starts the loiter clock.
    /// </summary>
    void HandleVisitInboundPhase()
    {
        visitBeginTime = Time.time;
        visitPhase = VisitPhase.LOITER;
    }
    
    /// <summary>
    /// On each tick, at most one unsent visit message whose Time offset has passed is sent, taking
    /// the first match in array order. For example, with visitBeginTime at 100 and a message Time
    /// of 20, the message is due at 120 seconds.
    /// </summary>
    void HandleVisitLoiterPhase()
    {
        var now = Time.time;
        var nextMessageData = CurrentVisit.MessagesDuringVisit
            .Where(m => !sentMessages.Contains(m.MessageId))
            .FirstOrDefault(m => m.Time + visitBeginTime <= now);

        SendMessage(nextMessageData.MessageId);
        sentMessages.Add(nextMessageData.MessageId);

        // For example, a visit starting at 100 with a duration of 60 switches to OUTBOUND on the
        // first tick at or after 160, and the after-visit message is sent then.
        if (visitBeginTime + CurrentVisit.VisitDurationSeconds <= now)
        {
            visitPhase = VisitPhase.OUTBOUND;
            SendMessage(CurrentVisit.MessageAfterVisit);
        }
        
        // Zero throttle keeps the ship holding position while it loiters.
        Steering.goForward(0f);
    }

    void HandleVisitOutboundPhase()
    {
        // The last visit is done, so the ship heads home.
        if (NextVisit == null)
        {
            missionPhase = MissionPhase.DEPART;
            return;
        }

        var nextWarpTarget = NextVisit.Target.GetComponent<RadarTarget>();
        var landingPoint = Steering.CalculateWarpLandingPoint(nextWarpTarget);
        // If the warp path to the next target is blocked, the ship waits while in orbit. Otherwise
        // it steers to a fixed course, thrusting at half power until the power system is ready for
        // warp, and requests a tactical warp once aligned within 0.01. It retries on each tick
        // until the path is clear.
        if (!Steering.IsPathClearForWarp(landingPoint))
        {
            if (Steering.IsInOrbit)
                return;
            
            Steering.autopilotCourse = new Vector3(0.5f, 0, -0.5f);
            Steering.goForward(Steering.IsPowerSystemReadyForWarp() ? 1f : 0.5f);
            if (Steering.AutopilotHeadingError < 0.01f)
                Steering.RequestTacticalWarp();
            
            return;
        }

        // A clear path means the ship moves on to the next visit in the array.
        InitiateVisit(currentVisitIndex + 1);
    }

    void HandleDepartPhase()
    {
        // The phase picks which farewell is sent; each farewell goes out only once.
        var messageId = missionPhase == MissionPhase.DEPART ? departingMessage : retreatedMessage;
        if (!sentMessages.Contains(messageId))
        {
            SendMessage(messageId);
            sentMessages.Add(messageId);
        }
        
        // Within 1000 units of home the mission ends, and LateUpdate deactivates the ship.
        if (transform.DistanceTo(moveToStartingPointOrder.WorldCoordinates) < 1000f)
        {
            readyToDepart = true;
            return;
        }

        // The return order is re-issued only when something else is current, so an order already
        // in progress is not restarted.
        if (CurrentOrder != moveToStartingPointOrder)
        {
            ClearOrders();
            AddOrder(moveToStartingPointOrder);        
        }
    }

    void LateUpdate()
    {
        if (readyToDepart)
        {
            // Coroutines are stopped before deactivation so no loop or cooldown keeps running on
            // the disabled ship.
            StopAllCoroutines();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// NO_MESSAGE sends nothing. An id with no matching entry in this object's holder logs an error.
    /// </summary>
    void SendMessage(CommandDemoExplorerCommsMessageId messageId)
    {
        if (messageId == CommandDemoExplorerCommsMessageId.NO_MESSAGE)
            return;
        // Messages are looked up only in the holder on this GameObject, and the first entry with a
        // matching id wins.
        var missionMessage = GetComponent<CommandDemoExplorerCommsMessageHolder>().messages.FirstOrDefault(m => m.id == messageId);
        if (missionMessage == null)
        {
            Debug.LogError("Missing message: " + messageId);
            return;
        }

        // ToList makes a new list, so the removals below never change the stored conversation.
        var geniuineMessages = missionMessage.messages.Where(x => true).ToList();

        var conversationType = missionMessage.converationType;
        switch (conversationType)
        {
            // For speakers A, B and C where B is unavailable: STOP_AT_FIRST keeps only A,
            // FILTER_OUT keeps A and C, and ALL_MUST_BE_AVAILABLE sends nothing.
            case ConverationType.STOP_AT_FIRST_UNAVAILABLE_PARTICIPANT:
                for (int i = 0; i < geniuineMessages.Count; i++)
                {
                    var msg = geniuineMessages[i];
                    if (!IsMessageOwnerAvailable(msg))
                    {
                        geniuineMessages.RemoveRange(i, geniuineMessages.Count - i);
                        break;
                    }
                }
                break;
            case ConverationType.FILTER_OUT_UNAVAILABLE_PARTICIPANTS:
                geniuineMessages.RemoveAll(Predicates.NotP<CommsMessage>(IsMessageOwnerAvailable));
                break;
            case ConverationType.ALL_PARTICIPANTS_MUST_BE_AVAILABLE:
                if (geniuineMessages.Any(Predicates.Not<CommsMessage>(IsMessageOwnerAvailable)))
                    geniuineMessages.Clear();
                break;
        }

        // The result may be empty after filtering; it is still handed to the dialog.
        CommsDialog.Instance.EnqueueMessages(geniuineMessages);
    }
    
    /// <summary>
    /// A speaker is available when an active explorer has its source name and is not in distress;
    /// the sender always is, so its own distress calls go out. Searched by component, as a map
    /// icon takes its ship's name.
    /// </summary>
    bool IsMessageOwnerAvailable(CommsMessage message)
    {
        var speaker = FindObjectsOfType<CommandDemoExplorerShipAI>().FirstOrDefault(ai => ai.name == message.Source);
        return speaker == this || speaker != null && !speaker.IsInDistress;
    }

    void SendUnderAttackMessageWithCooldown()
    {
        // A running cooldown swallows further under-attack messages, so at most one is sent every
        // 30 seconds.
        if (underAttackMessageRoutine == null)
            underAttackMessageRoutine = StartCoroutine(DoSendUnderAttackMessage());
    }

    IEnumerator DoSendUnderAttackMessage()
    {
        SendMessage(underAttackMessage);
        yield return new WaitForSeconds(UNDER_ATTACK_MESSAGES_COOLDOWN_SECONDS);
        // Clearing the field ends the cooldown and also this part of IsInDistress.
        underAttackMessageRoutine = null;
    }


    /// <summary>
    /// The normal order is ARRIVE, then VISIT_OBJECT, then DEPART; RETREAT is entered only from the
    /// damage handler.
    /// </summary>
    enum MissionPhase
    {
        ARRIVE,
        VISIT_OBJECT,
        RETREAT,
        DEPART,
    }

    /// <summary>
    /// Cycles once per visit: INBOUND until arrival, LOITER for the visit duration, OUTBOUND until
    /// the next warp is possible.
    /// </summary>
    enum VisitPhase
    {
        INBOUND,
        LOITER,
        OUTBOUND,
    }
}
    
/// <summary>
/// Holds inspector data for one stop: where to go, what to say before, during and after, and how
/// long to stay.
/// </summary>
[Serializable]
public class CommandDemoExplorerVisit
{
    [SerializeField]
    SphereOfInfluence target;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId messageBeforeVisit;
    
    [SerializeField]
    CommandDemoExplorerVisitMessage[] messagesDuringVisit;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId messageAfterVisit;
    
    [SerializeField]
    int visitDurationSeconds;

    public SphereOfInfluence Target => target;
    public CommandDemoExplorerCommsMessageId MessageBeforeVisit => messageBeforeVisit;
    public CommandDemoExplorerVisitMessage[] MessagesDuringVisit => messagesDuringVisit;
    public CommandDemoExplorerCommsMessageId MessageAfterVisit => messageAfterVisit;
    public int VisitDurationSeconds => visitDurationSeconds;
}

/// <summary>
/// Time is a delay in seconds after the loiter clock starts (visitBeginTime), at which this message
/// becomes due.
/// </summary>
[Serializable]
public struct CommandDemoExplorerVisitMessage
{
    [SerializeField]
    int time;
    
    [SerializeField]
    CommandDemoExplorerCommsMessageId messageId;

    public int Time => time;
    public CommandDemoExplorerCommsMessageId MessageId => messageId;
}
}
