/*
 * Plays music on the attached AudioSource, choosing each track by a mood derived from the player
 * ship's battle intensity, warp state and nearby pirates, or from an override. Update resumes or
 * pauses playback, forces a crossfade when the mood changes, and starts one as a clip nears its
 * end. Only one FadeToNextTrack coroutine runs at a time: it is tracked in fadeRoutine, which the
 * other steps check before acting. Tracks played past 80% are recorded in
 * MelvoVexSettings.HeardMusicTracks, so the next pick avoids them until every track of a mood has
 * been heard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.Map;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using LORVEVEX.WarpStates;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LORVEVEX.Utility
{
	[RequireComponent(typeof(AudioSource))]
	public class MusicPlayer : MonoBehaviour
	{
		#region Inspector
		/// <summary>
		/// Start converts each source clip into a ParsedMusicClip; positions in parsedMusic are the
		/// indices stored as heard tracks.
		/// </summary>
		[SerializeField] private List<MusicClip> music;

		[Header("Controls")]
		[SerializeField]
		private bool doSkip;
		[SerializeField]
		private MusicType moodOverride;
		[SerializeField] private bool isOverrideMood;
		
		[Header("Debug")]
		[SerializeField] private int timeLeftForInspector;
		[SerializeField] private int currentIndexForInspector;
		[SerializeField] private MusicType currentMoodForInspector;
		[SerializeField] private int timeSinceLastClipChangeForInspector;
		#endregion


		#region internals
		
		private AudioSource audioSource;
		private ParsedMusicClip[] parsedMusic;
		private Coroutine fadeRoutine;
		private static readonly float FADE_TIME = 0.5f;
	    public bool isEnabled = true;
		
		private MusicType currentMood;
		private float lastMoodChangeTime;
		private int currentClipIndex;
		ParsedMusicClip CurrentClip => parsedMusic[currentClipIndex];
		/// <summary>
		/// Measured to the clip's EndTime when it has one, otherwise to the end of the audio data.
		/// </summary>
		float ClipRemainingTime => CurrentClip.EndTime != null ? CurrentClip.EndTime.Value - audioSource.time : audioSource.clip.length - audioSource.time;
		private float lastClipChangeTime;

		#endregion

		#region API
		/// <summary>
		/// Setting null turns the override off without clearing the stored mood; a value turns it
		/// on.
		/// </summary>
		public MusicType? MoodOverride
		{
			get => moodOverride;
			set
			{
				isOverrideMood = value != null;
				if (value != null) moodOverride = value.Value;
			}
		}

		public void ToggleEnabled()
		{
			isEnabled = !isEnabled;
		}
		#endregion

		#region Event Handlers
		
		private void Awake()
		{
			audioSource = GetComponent<AudioSource>();
		}

		private void Start()
		{
			parsedMusic = music.Select(m => new ParsedMusicClip(m)).ToArray();
			// No clip is playing yet, so the coroutine skips the fade-out and goes straight to
			// choosing a track for the initial mood.
			fadeRoutine = StartCoroutine(FadeToNextTrack(currentMood));
		}
		#endregion

		private void Update()
		{
			HandlePauseResume();
			ChangeClipIfNecessary();
			HandleFadeInFadeOut();
			
			currentIndexForInspector = currentClipIndex;
			timeLeftForInspector = Mathf.RoundToInt(ClipRemainingTime);
			currentMoodForInspector = CalculateMood();
			timeSinceLastClipChangeForInspector = Mathf.FloorToInt(Time.unscaledTime - lastClipChangeTime);

			if (doSkip)
			{
				// Lands 3 seconds from the end, inside the 5.5-second window, so the next frame's
				// HandleFadeInFadeOut starts the transition.
				audioSource.time += ClipRemainingTime - 3;
				doSkip = false;
			}
		}

		private void HandlePauseResume()
		{
			if (isEnabled && !audioSource.isPlaying && audioSource.clip != null)
			{
				// Playback is left to the running fade coroutine, which starts the next clip
				// itself.
				if (fadeRoutine != null) return;
				audioSource.Play();
			}
			else if (!isEnabled && audioSource.isPlaying)
			{
				audioSource.Pause();
			}
		}
		

		private void HandleFadeInFadeOut()
		{
			if (!audioSource.isPlaying || fadeRoutine != null) return;
			// Starts the fade 5.5 seconds before the end so it finishes before the clip does; the
			// next track follows the mood of the moment.
			if (ClipRemainingTime <= FADE_TIME + 5)
			{
				fadeRoutine = StartCoroutine(FadeToNextTrack(CalculateMood()));
			}
		}

		private MusicType CalculateMood()
		{
			if (isOverrideMood) return moodOverride;

			if (EntityManagers.Instance == null) return MusicType.EPIC_BUILDUP;
			if (MapLogic.IsMapEnabled())
			{
				// On the map the mood becomes EPIC_BUILDUP unless the current clip has under 6
				// seconds left, in which case the current mood is kept.
				return ClipRemainingTime >= 6f ? MusicType.EPIC_BUILDUP : currentMood;
			}
			
			if (!EntityManagers.Instance || !EntityManagers.Instance.PlayerShipPresent) return MusicType.EPIC_BUILDUP;

			var playerShipObj = EntityManagers.Instance.PlayerShip;
			if (playerShipObj == null) return currentMood;

			// Example: intensity 0.05 gives BUILDUP, 0.5 gives BATTLE and 0.8 gives EPIC_BATTLE;
			// once in EPIC_BATTLE, the mood stays there until intensity falls to 0.1 or below.
			var battleIntensity = playerShipObj.GetComponent<PlayerShip>().CalculateBattleIntensity();
			if (battleIntensity > 0f)
			{
				if (currentMood == MusicType.EPIC_BATTLE && battleIntensity > 0.1f) return currentMood;
				if (battleIntensity <= 0.1f) return MusicType.BUILDUP;
				if (battleIntensity <= 0.7f) return MusicType.BATTLE;
				return MusicType.EPIC_BATTLE;
			}

			var warpState = playerShipObj.GetComponent<Steering>().warpState;
			if (warpState is WarpStateInWarp) 
				return MusicType.EPIC_BUILDUP;

			var sensor = playerShipObj.GetComponent<Sensor>();
			if (sensor != null)
			{
				// Pirates closer than 2000 units: 1 to 7 give BUILDUP, 8 or more give
				// EPIC_BUILDUP.
				var numNearbyPirates = sensor.KnownObjects.Count(ko =>
					ko.Race == Race.PIRATES && playerShipObj.transform.DistanceTo(ko.EffectivePosition) < 2000f);
				if (numNearbyPirates > 0)
				{
					return numNearbyPirates <= 7 ? MusicType.BUILDUP : MusicType.EPIC_BUILDUP;
				}
			}

			return MusicType.CALM;
		}

		private void ChangeClipIfNecessary()
		{
			if (fadeRoutine != null) return; // a change is already in progress

			if (lastClipChangeTime + 10 > Time.unscaledTime) return; // don't change too frequently. that we we can do less complex checks

			var nextMood = CalculateMood();
			if (currentMood == nextMood) return;
			// No forced change when the playing clip is also tagged for the new mood; the same
			// holds further down for any parsed entry sharing the current AudioClip.
			if (CurrentClip.Types.Contains(nextMood)) return;

			// A buildup rising into its matching battle mood is not forced; the change waits for
			// the clip's natural end.
			if ((currentMood == MusicType.BUILDUP && nextMood == MusicType.BATTLE) 
			    || (currentMood == MusicType.EPIC_BUILDUP && nextMood == MusicType.EPIC_BATTLE))
				return;

			// Epic moods are not cut off while more than 6 seconds of the clip remain.
			if (audioSource.isPlaying && ClipRemainingTime > 6)
			{
				if (currentMood == MusicType.EPIC_BATTLE || currentMood == MusicType.EPIC_BUILDUP) return;
			}

			if (parsedMusic.Any(m => m.AudioClip == audioSource.clip && m.Types.Contains(nextMood))) return;

			Debug.Log($"mood changed to {nextMood}");
			fadeRoutine = StartCoroutine(FadeToNextTrack(nextMood, true));
		}

		private IEnumerator FadeToNextTrack(MusicType nextMood, bool forceChange = false)
		{
			var nextIndex = GetNextClipIndex(nextMood);

			// The fade-out ceiling follows the outgoing mood; BUILDUP plays at 0.7.
			var maxVolume = currentMood == MusicType.BUILDUP ? 0.7f : 1f;
			if (audioSource.isPlaying)
			{
				// A forced change with more than 5 seconds left fades out over the next half
				// second; otherwise the fade targets the clip's end. Example: with the end at 100
				// s, volume is (100 - 99.55 - 0.2) / 0.5 = 0.5 at 99.55 s, and silence follows
				// from 99.8 s.
				var clipEndTime = (forceChange && ClipRemainingTime > 5) ? audioSource.time + FADE_TIME : CurrentClip.EndTime ?? audioSource.clip.length;
				float volume;
				do
				{
					volume = Mathf.Clamp((clipEndTime - audioSource.time - 0.2f) / FADE_TIME, 0f, maxVolume);
					audioSource.volume = volume;
					yield return new WaitForSecondsRealtime(0.01f);
				} while (volume > 0 && isEnabled);

				audioSource.volume = 0f;

				// Example: a start of 0, a fade ending at 90 and a Length of 100 give 0.9, so the
				// track counts as heard.
				if ((clipEndTime - (CurrentClip.StartTime ?? 0f)) / CurrentClip.Length > 0.8f)
				{
					var tmpList = MelvoVexSettings.HeardMusicTracks.ToList();
					tmpList.Add(currentClipIndex);
					MelvoVexSettings.HeardMusicTracks = tmpList;
				}
			}

			audioSource.Stop();
			lastClipChangeTime = Time.unscaledTime;
			currentMood = nextMood;
			
			if (nextIndex == -1) // no more music available
			{
				isEnabled = false;
				yield break;
			}

			var nextClip = parsedMusic[nextIndex];
			audioSource.clip = nextClip.AudioClip;
			audioSource.time = nextClip.StartTime ?? 0f;
			audioSource.volume = 0f;
			audioSource.Play();

			currentClipIndex = nextIndex;

			maxVolume = nextMood == MusicType.BUILDUP ? 0.7f : 1f;

			while (audioSource.clip.loadState != AudioDataLoadState.Loaded) yield return new WaitForSecondsRealtime(.01f);

			// Fade-in is measured from the clip's start offset, so volume reaches the ceiling 0.5
			// seconds into playback, or 0.35 seconds for BUILDUP's 0.7.
			var beginTime = nextClip.StartTime ?? 0f;
			float volume2;
			do
			{
				volume2 = Mathf.Clamp((audioSource.time - beginTime) / FADE_TIME, 0f, maxVolume);
				audioSource.volume = volume2;
				yield return new WaitForSecondsRealtime(0.01f);
			} while (volume2 < maxVolume && isEnabled);

			audioSource.volume = maxVolume;
			// Clearing the handle lets Update's checks start the next fade or mood change.
			fadeRoutine = null;
		}

		private int GetNextClipIndex(MusicType nextMood)
		{
			var heardIndices = MelvoVexSettings.HeardMusicTracks.ToArray();
			var clipCandidates = GetNextClipCandidates(nextMood);
			// Example: with CALM tracks at indices 0, 1 and 2, clip 0 playing, and 1 and 2 heard,
			// no candidate is left; the CALM indices are dropped from the heard list and the retry
			// yields 1 or 2.
			if (clipCandidates.Length == 0)
			{
				// remove all tracks that match the mood from the list
				MelvoVexSettings.HeardMusicTracks = heardIndices.Where(i => !parsedMusic[i].Types.Contains(nextMood));
				// try again
				clipCandidates = GetNextClipCandidates(nextMood);
				
				if (clipCandidates.Length == 0) // no music of that type available
				{
					// the only matching track may be the current one; replay it
					if (currentClipIndex < parsedMusic.Length && parsedMusic[currentClipIndex].Types.Contains(nextMood))
						return currentClipIndex;
					Debug.LogError($"No music tracks for mood {nextMood}");
					isEnabled = false;
					return -1;
				}
			}

			var candidate = clipCandidates[Random.Range(0, clipCandidates.Length)];
			// Maps the randomly picked clip back to its index in parsedMusic.
			return Array.IndexOf(parsedMusic, candidate);
		}

		private ParsedMusicClip[] GetNextClipCandidates(MusicType nextMood)
		{
			var heardIndices = MelvoVexSettings.HeardMusicTracks.ToArray();
			// Candidates exclude the playing clip and every heard index, and must carry the mood.
			return parsedMusic.Where((c,index) => 
				currentClipIndex != index 
				&& !heardIndices.Contains(index) 
				&& c.Types.Contains(nextMood)
				).ToArray();;
		}
	}
}
