/*
 * Alert data sent from one entity to another: an id from a fixed list, owner and recipient
 * transforms, priority, an end time and a time to react.
 */
using UnityEngine;

namespace LORVEVEX.Utility
{
    public enum AlertID
    {
        CONTAINER_WITH_MONEY,
        PLAYER_INTENTION,
        LUCRATIVE_TARGET,
        A_MINE,
        A_MINE_LASER_ARMED,
        A_MINE_POSITIONED,
        A_MINE_PLAYER_ALERTED,
        A_MINE_ATTACKING_PLAYER,
        A_MINE_UP_CARGO_TRAIN,
        A_MINE_EXPLODING,
        A_MINE_COOL_RAYGUN_SOUND_EFFECTS,
        A_PIRATE_BASE,
        A_PIRATE_BASE_LASER_ARMED,
        A_PIRATE_BASE_POSITIONED,
        A_PIRATE_BASE_PLAYER_ALERTED,
        A_PIRATE_BASE_ATTACKING_PLAYER,
        A_PIRATE_BASE_UP_CARGO_TRAIN,
        A_PIRATE_BASE_EXPLODING,
        TD2_A_PIRATE_BASE_COOL_RAYGUN_SOUND_EFFECTS,
        TD4_INTRO_PIRATE_BASE_COOL_RAYGUN_SOUND_EFFECTS,
        PLAYER_ABOUT_TO_FIRE_1,
        PLAYER_ABOUT_TO_FIRE_2,
        PLAYER_ABOUT_TO_FIRE_3,
        MISSILE,
        SKIRMISH_TIMESTAMP,
    }

    public struct Alert
    {
        public Transform owner, recipient;
        public int priority;
        /// <summary>
        /// endTime is an absolute Time.time value; MissileTrackBehavior sets it at spawn and writes
        /// its time-to-target estimate into timeToReact on each update.
        /// </summary>
        public float endTime, timeToReact;
        public AlertID id;
    }
}
