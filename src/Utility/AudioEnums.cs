/*
 * Audio types: an alert ID, a serializable music clip entry with its music types, loop flag and
 * string start and end times, and music categories.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace LORVEVEX.Utility {
	public enum AlertID {
		MISSILE
	}

	[Serializable]
	public struct MusicClip {
        public AudioClip audioClip;
        public MusicType[] types;
        public bool isLoop;
        public String startTime;
        public String endTime;
	}

	[Serializable]
	public enum MusicType  {
		CALM,
		BUILDUP,
		BATTLE,
		EPIC_BUILDUP,
		EPIC_BATTLE
	}
}
