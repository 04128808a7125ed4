/*
 * Records kill events as attacker and victim GUIDs plus the victim's position. It answers who
 * killed a target and how many kills an attacker has, and dumps every event to the Unity log on
 * quit or when printRecording is ticked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.Utility
{
    public class BattleEventRecorder : MonoBehaviour
    {
        public bool printRecording;
        private readonly List<BattleEvent> events = new List<BattleEvent>();

        private void OnApplicationQuit()
        {
            DoPrintRecording();
        }

        private void Update()
        {
            // Inspector toggle: printing happens once on the next frame, then the flag is cleared.
            if (printRecording)
            {
                DoPrintRecording();
                printRecording = false;
            }
        }

        private void DoPrintRecording()
        {
            // Aggregate throws on an empty sequence, so printing is skipped when nothing was
            // recorded; otherwise it prints one "attacker killed victim at position" line per
            // event.
            if (events.Count > 0)
            {
                Debug.Log(
                    events
                        .Select(e => $"{e.AttackerId} killed {e.VictimId} at {e.VictimPosition}")
                        .Aggregate((a, b) => a + "\n" + b)
                );
            }
        }

        public void RecordEvent(RadarTarget attacker, RadarTarget victim, Vector3 victimPosition)
        {
            // Only the GUIDs, read at record time, are stored, so lookups compare by GUID rather
            // than by object reference.
            events.Add(new BattleEvent(attacker.Guid, victim.Guid, victimPosition));
        }

        public Optional<BattleEvent> WhoKilled(RadarTarget whom)
        {
            return events.Where(e => whom.Guid == e.VictimId).SelectSingle();
        }

        public int GetNumberOfKills(RadarTarget attacker)
        {
            return events.Count(e => attacker.Guid == e.AttackerId);
        }

        public class BattleEvent
        {
            private readonly Guid attackerId;
            private readonly Guid victimId;
            private readonly Vector3 victimPosition;

            public BattleEvent(Guid attackerId, Guid victimId, Vector3 victimPosition)
            {
                this.attackerId = attackerId;
                this.victimId = victimId;
                this.victimPosition = victimPosition;
            }

            public Guid AttackerId => attackerId;
            public Guid VictimId => victimId;
            public Vector3 VictimPosition => victimPosition;
        }
    }
}
